using System;
using System.Linq;
using System.Text;

namespace DeployLib
{
    /// <summary>設定を適用するデバイスのプロファイルを管理するクラス</summary>
    public class SettingProfile
    {
        private System.Guid _uniqueID;

        /// <summary> setting file password </summary>
        public System.String SettingPassword { get; set; } = string.Empty;

        /// <summary>デバイスの登録情報</summary>
        public DeviceProfile DeviceInformation { get; set; }

        /// <summary>追加設定情報</summary>
        public ExtraSettingProfile ExtraSettings { get; set; }

        /// <summary>設定を含むファイル</summary>
        public System.IO.FileInfo SettingFile { get; set; }

        /// <summary>参照名</summary>
        public System.Guid UniqueID
        {
            get
            {
                return _uniqueID;
            }
        }

        /// <summary>コンストラクタ</summary>
        public SettingProfile()
        {
            _uniqueID = System.Guid.NewGuid();
        }

        /// <summary>コンストラクタ</summary>
        public SettingProfile(SettingProfile profile)
        {
            this.DeviceInformation = profile.DeviceInformation;
            this.SettingFile = profile.SettingFile;
            this._uniqueID = profile.UniqueID;
            this.ExtraSettings = profile.ExtraSettings;
            this.SettingPassword = profile.SettingPassword;
        }


        /// <summary>
        /// デバッグ用に値を文字列として返す
        /// </summary>
        public override string ToString()
        {
            System.Text.StringBuilder sb = new StringBuilder();
            sb.Append(this.DeviceInformation?.ToString());
            sb.Append(", ");
            sb.Append(this.SettingFile?.FullName);
            sb.Append(", ");
            sb.Append(this._uniqueID.ToString());
            sb.Append(", ");
            sb.Append(string.IsNullOrEmpty(this.SettingPassword) ? string.Empty : "********");
            return sb.ToString();
        }

        /// <summary>Checks the equality</summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                 return false;
            }
            if (Object.ReferenceEquals(this, obj))
            {
                return true;
            }
            // use the UUID to check the equality
            SettingProfile target = obj as SettingProfile;
            if (target == null)
            {
                return false;
            }
            return target._uniqueID.Equals(this._uniqueID);
        }


        /// <summary>returns the hashcode</summary>
        public override int GetHashCode()
        {
           return _uniqueID.GetHashCode();
        }
    }
}

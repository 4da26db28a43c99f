/*
 * Reads and writes lists of SettingProfile as a text file, optionally inside a password-protected
 * ZIP. Both public calls run on the thread pool and, when a password is given, use a temporary
 * work directory that is deleted recursively in finally: import extracts the archive there and
 * reads the single extracted file, export writes the CSV there and archives it to the requested
 * path. Reading picks the first converter that recognises the text, while writing always uses the
 * Ver2 format. DeviceInterface holds the connection details of one device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using DeployLib.SettingProfilesConverter;
using DeployLib.SettingProfilesFile;

namespace DeployLib
{
    public class SettingProfilesManager
    {
        /// <summary>
        /// Labels for the nine CSV columns, in column order.
        /// </summary>
        internal static readonly string[] sCSVLabels = new string[]
{
            "Model Name",
            "Serial Number",
            "Interface (USB/NETWORK_IPV4)",
            "MAC Address/Vendor ID",
            "Node Name/Product ID",
            "File Path",
            "Password",
            "Json Schema",
            "Package Password"
};

        /// <summary>
        /// Text for each connection type; Unknown has no entry, so indexing with it throws
        /// KeyNotFoundException.
        /// </summary>
        internal static readonly Dictionary<DeviceInterface.ConnectionType, string> sInterfaceTypeDictionary = new Dictionary<DeviceInterface.ConnectionType, string>
        {
            { DeviceInterface.ConnectionType.USB, "USB" },
            { DeviceInterface.ConnectionType.Network_IPv4, "NETWORK_IPV4" },
            { DeviceInterface.ConnectionType.Network_IPv6, "NETWORK_IPV6" },
            { DeviceInterface.ConnectionType.Bluetooth, "BLUETOOTH" },
        };

        #region API

        public static async Task<List<SettingProfile>> ImportSettingProfiles(string filePath, string password = null)
        {
            return await Task.Run(async () =>
            {
                DirectoryInfo tempDir = null;

                try
                {
                    var file = new FileInfo(filePath);

                    // A missing file is rejected before any extraction is attempted.
                    if (file.Exists == false)
                    {
                        throw new ArgumentException();
                    }

                    if (!string.IsNullOrEmpty(password))
                    {
                        tempDir = new DirectoryInfo(SettingUtils.GetWorkDirectoryName());
                        if (tempDir.Exists == false)
                        {
                            tempDir.Create();
                            tempDir.Refresh();
                        }

                        var extractedFiles = await FilePackager.ZIPExtract(file, tempDir, password);
                        // Only a single extracted file replaces the input; with zero or several,
                        // the archive path itself goes to ReadProfiles, which then needs a
                        // converter that accepts its content.
                        if (extractedFiles.Count == 1)
                        {
                            file = extractedFiles[0];
                        }
                    }

                    return ReadProfiles(file);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // Runs on success and failure alike, removing the work directory with
                    // everything extracted into it.
                    if (tempDir?.Exists == true)
                    {
                        tempDir.Delete(true);
                    }
                }
            }).ConfigureAwait(false);
        }

        public static async Task ExportSettingProfiles(List<SettingProfile> settingProfiles, string filePath, string password = null)
        {
            await Task.Run(async () =>
            {
                // Create a file to ZIP if required
                DirectoryInfo tempDir = null;
                var plainFilePath = filePath;
                if (!string.IsNullOrEmpty(password))
                {
                    tempDir = new DirectoryInfo(SettingUtils.GetWorkDirectoryName());
                    if (tempDir.Exists == false)
                    {
                        tempDir.Create();
                    }
                    // With a password the CSV is first written into the work directory under the
                    // target's base name plus .csv, e.g. out.zip gives out.csv, and only the
                    // archive lands at filePath.
                    plainFilePath = Path.Combine(tempDir.FullName, Path.GetFileNameWithoutExtension(plainFilePath) + ".csv");
                }
                var file = new FileInfo(plainFilePath);

                // Save memory: Is there any CSV file already existed?
                var fileExists = file.Exists;

                try
                {
                    WriteProfiles(settingProfiles, file);

                    // Make ZIP if required
                    if (!string.IsNullOrEmpty(password))
                    {
                        var actualFilePath = new FileInfo(filePath);
                        await FilePackager.ZIPArchive(new List<FileInfo>() { file }, actualFilePath.Directory, actualFilePath.Name, password);
                    }
                }
                catch (Exception ex)
                {
                    // Save memory: to be clean up if anything wrong
                    file.Refresh();
                    // Deletes the plain file only when it did not exist before this call, so a
                    // pre-existing file at that path is kept, though WriteProfiles may already
                    // have overwritten its contents.
                    if (fileExists == false && file.Exists)
                    {
                        file.Delete();
                    }

                    throw ex;
                }
                finally
                {
                    if (tempDir?.Exists == true)
                    {
                        tempDir.Delete(true);
                    }
                }

                return;
            }).ConfigureAwait(false);
        }
        #endregion

        #region Work
        internal static List<SettingProfile> ReadProfiles(FileInfo settingProfilesFile)
        {
            // FileShare.ReadWrite lets the file be read while another process has it open for
            // writing.
            using (var fileStream = new FileStream(settingProfilesFile.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(fileStream))
            {
                string fileText = reader.ReadToEnd();

                // Order matters: the first converter whose IsAbleToConvert accepts the text wins,
                // so Ver2 is tried before Ver1 and BraleNix.
                var converter = new List<ISettingProfilesConverter>
                {
                    new SettingProfilesVer2Converter(),
                    new SettingProfilesVer1Converter(),
                    new BraleNixProfilesConverter()
                }.FirstOrDefault(c => c.IsAbleToConvert(fileText));

                if (converter == null)
                {
                    throw new ArgumentException(settingProfilesFile.Name + " is not able to read.");
                }

                // A null result from the converter is returned as null rather than an empty list.
                return converter.ConvertToObject(fileText, settingProfilesFile.FullName)?.ToList();
            }
        }

        internal static void WriteProfiles(List<SettingProfile> profiles, FileInfo file)
        {
            // FileMode.Create truncates an existing file, and the output is always Ver2 text.
            using (var fileStream = file.Open(FileMode.Create, FileAccess.Write))
            using (var writer = new StreamWriter(fileStream))
            {
                var converter = new SettingProfilesVer2Converter();
                var text = converter.ConvertToText(profiles, file.FullName);
                writer.Write(text);
                fileStream.Flush();
                return;
            }
        }
        #endregion
    }

    /// <summary>
    /// Connection details for one device; which properties apply depends on Connection, as ToString
    /// shows.
    /// </summary>
    [Serializable()]
    public class DeviceInterface
    {
        public enum ConnectionType
        {
            USB,
            Network_IPv4,
            Network_IPv6,
            Bluetooth,
            Unknown
        }

        public ConnectionType Connection { get; set; }
        public string IPAddress { get; set; }
        public string NodeName { get; set; }
        public string MACAddress { get; set; }
        public string SerialNumber { get; set; }
        public int VendorID { get; set; }
        public int ProductID { get; set; }
        public bool PhoenixAvailable { get; set; }
        public int? TCPIPTimeout { get; set; }

        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();

            sb.Append(Connection.ToString());
            sb.Append(", ");

            // USB devices print as USB, 1234, 5678 with vendor and product IDs in decimal; any
            // other connection lists address, node name, MAC, serial number, PhoenixAvailable and
            // timeout, where a null timeout adds nothing after the last comma.
            if (Connection == ConnectionType.USB)
            {
                sb.Append(VendorID);
                sb.Append(", ");
                sb.Append(ProductID);
            }
            else
            {
                sb.Append(IPAddress);
                sb.Append(", ");
                sb.Append(NodeName);
                sb.Append(", ");
                sb.Append(MACAddress);
                sb.Append(", ");
                sb.Append(SerialNumber);
                sb.Append(", ");
                sb.Append(PhoenixAvailable.ToString());
                sb.Append(", ");
                sb.Append(TCPIPTimeout);
            }

            return sb.ToString();
        }
    }
}

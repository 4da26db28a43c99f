using DeployLib;
using FirmwareBinaryCrypt.Lib;
using GalaSoft.MvvmLight.Command;
using LocalFirmUpdateTool.App.Model;
using LocalFirmUpdateTool.App.Presentation;
using LocalFirmUpdateTool.Core.FirmUpdate;
using LocalFirmUpdateTool.Core.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LocalFirmUpdateTool.App.ViewModel
{
	/// <summary>
	/// The update dialog: reads the device's Sub1 firmware version, then sends the device's firmware files
	/// of the settings file, decrypted, in their order.
	/// </summary>
	public class UpdateProcessDialogViewModel : GalaSoft.MvvmLight.ViewModelBase
	{
		/// <summary>
		/// The device's entry in the settings file: its name and firmware list.
		/// </summary>
		public SettingFileData.SupportDeviceInfo SupportDeviceInfo { get; }

		public UpdateProgressState State
		{
			get => this.state;
			private set
			{
				this.state = value;
				base.RaisePropertyChanged(() => this.State);
				this.UpdateCommand.RaiseCanExecuteChanged();
				this.CancelCommand.RaiseCanExecuteChanged();
				this.CloseCommand.RaiseCanExecuteChanged();
			}
		}

		public string Sub1Version
		{
			get => this.sub1Version;
			private set
			{
				this.sub1Version = value;
				base.RaisePropertyChanged(() => this.Sub1Version);
			}
		}

		public string SendingFirmwareName
		{
			get => this.sendingFirmwareName;
			private set
			{
				this.sendingFirmwareName = value;
				base.RaisePropertyChanged(() => this.SendingFirmwareName);
			}
		}

		public SendProgress SendProgress
		{
			get => this.sendProgress;
			private set
			{
				this.sendProgress = value;
				base.RaisePropertyChanged(() => this.SendProgress);
			}
		}

		public string ErrorMessage
		{
			get => this.errorMessage;
			private set
			{
				this.errorMessage = value;
				base.RaisePropertyChanged(() => this.ErrorMessage);
			}
		}

		public RelayCommand UpdateCommand
		{
			get => this.updateCommand ?? (this.updateCommand = new RelayCommand(async () =>
			{
				await this.Update();
			}, () => (this.State == UpdateProgressState.Waitinig)));
		}

		public RelayCommand CancelCommand
		{
			get => this.cancelCommand ?? (this.cancelCommand = new RelayCommand(() =>
			{
				this.cancellationTokenSource?.Cancel();
			}, () => (this.State == UpdateProgressState.Updating)));
		}

		public RelayCommand CloseCommand
		{
			get => this.closeCommand ?? (this.closeCommand = new RelayCommand(() =>
			{
				this.dialogService.Dismiss();
			}, () => (this.State != UpdateProgressState.Updating)));
		}

		public UpdateProcessDialogViewModel(UpdateProcessDialogService dialogService, DeviceProfile deviceProfile)
		{
			this.dialogService = dialogService;
			this.deviceProfile = deviceProfile;
			this.SupportDeviceInfo = SettingManager.Instance.GetSupportDeviceInfoWithSearchDeviceName(deviceProfile.ModelName);
			this.State = UpdateProgressState.Checking;

			_ = this.CheckSub1Version();
		}

		private async Task CheckSub1Version()
		{
			LogManager.Instance.WriteLog("Check Sub1 version : " + this.deviceProfile.ModelName);
			try
			{
				this.Sub1Version = await Task.Run(() => VersionCheckService.GetSub1Version(this.deviceProfile));
				LogManager.Instance.WriteLog("Sub1 version : " + this.Sub1Version);
			}
			catch (Exception e)
			{
				LogManager.Instance.WriteLog("GetSub1Version Exception : " + e.ToString());
			}

			this.State = UpdateProgressState.Waitinig;
		}

		private async Task Update()
		{
			var firmUpdateService = new FirmUpdateService(this.deviceProfile);
			var decryptedFirmBinInfos = new List<DecryptedFirmBinInfo>();
			var tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
			this.cancellationTokenSource = new CancellationTokenSource();

			try
			{
				this.State = UpdateProgressState.Confirming;
				LogManager.Instance.WriteLog("Confirm firmware updatable : " + this.deviceProfile.ModelName);
				if (!await firmUpdateService.ConfirmFirmUpdatable())
				{
					this.Fail("This device does not accept a firmware update.");
					return;
				}

				// decrypted last first onto the stack, so that it gives them back in the settings' order
				Directory.CreateDirectory(tempDirectory);
				var firmwareInfoList = this.SupportDeviceInfo.FirmwareInfoList;
				for (int i = firmwareInfoList.Count - 1; i >= 0; i--)
				{
					var firmBinaryPath = Path.Combine(AppContext.BaseDirectory, firmwareInfoList[i].FirmBinaryPath);
					LogManager.Instance.WriteLog("Decrypt : " + firmBinaryPath);
					decryptedFirmBinInfos.Push(new DecryptedFirmBinInfo(
						firmwareInfoList[i],
						await FileCryptService.DecryptFile(firmBinaryPath, tempDirectory)));
				}

				this.State = UpdateProgressState.Updating;
				while (decryptedFirmBinInfos.Count > 0)
				{
					var decryptedFirmBinInfo = decryptedFirmBinInfos.Pop();
					this.SendingFirmwareName = decryptedFirmBinInfo.SettingFirmInfo.FirmwareDisplayName;
					LogManager.Instance.WriteLog("Send : " + this.SendingFirmwareName);

					var result = await firmUpdateService.SendFirm(
						decryptedFirmBinInfo.DecryptedFilePath,
						SettingManager.Instance,
						(progress) => { this.SendProgress = progress; },
						this.cancellationTokenSource.Token);

					LogManager.Instance.WriteLog("Send result : " + result.isSuccess + ", " + result.firmUpdateError);
					if (!result.isSuccess)
					{
						this.Fail("Sending " + this.SendingFirmwareName + " failed (" + result.firmUpdateError + ").");
						return;
					}
				}

				this.State = UpdateProgressState.Finished;
				LogManager.Instance.WriteLog("Update finished.");
			}
			catch (Exception e)
			{
				LogManager.Instance.WriteLog("Update Exception : " + e.ToString());
				this.Fail(e.Message);
			}
			finally
			{
				// the decrypted files
				if (Directory.Exists(tempDirectory))
				{
					Directory.Delete(tempDirectory, true);
				}
			}
		}

		private void Fail(string message)
		{
			LogManager.Instance.WriteLog("Error : " + message);
			this.ErrorMessage = message;
			this.State = UpdateProgressState.ErrorOccured;
		}

		#region fields

		private readonly UpdateProcessDialogService dialogService;

		private readonly DeviceProfile deviceProfile;

		private CancellationTokenSource cancellationTokenSource = null;

		private UpdateProgressState state;

		private string sub1Version = null;

		private string sendingFirmwareName = null;

		private SendProgress sendProgress = null;

		private string errorMessage = null;

		private RelayCommand updateCommand = null;

		private RelayCommand cancelCommand = null;

		private RelayCommand closeCommand = null;

		#endregion
	}
}

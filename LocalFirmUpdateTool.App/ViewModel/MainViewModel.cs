/*
 * Drives the main window. It searches the network and USB for devices, keeps the supported ones in
 * an observable list, and opens the update or information dialog on command. Loading the view or
 * pressing refresh cancels any running search, clears the list, and starts a broadcast network
 * search and a USB search in parallel on a background task. Each found profile goes through
 * DeviceFoundCallback, which filters it against the settings and adds it on the UI thread.
 * Starting an update cancels the current search before showing the modal progress dialog.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Threading;
using LocalFirmUpdateTool.App.Model;
using LocalFirmUpdateTool.App.Presentation;
using LocalFirmUpdateTool.Core.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace LocalFirmUpdateTool.App.ViewModel
{
	public class MainViewModel : GalaSoft.MvvmLight.ViewModelBase
	{
		public System.Collections.ObjectModel.ObservableCollection<DeviceInfoDispObj>
			DeviceInfoDispObjCollection { get; } = new System.Collections.ObjectModel.ObservableCollection<DeviceInfoDispObj>();

		/// <summary>
		/// The view model raises change notification for this property by hand after every clear
		/// and add.
		/// </summary>
		public bool OneOrMoreDeviceFound => (this.DeviceInfoDispObjCollection.Count > 0);

		/// <summary>
		/// Search Device
		/// </summary>
		private DeployLib.DeviceSearcher deviceSearcher = null;

		private CancellationTokenSource cancellationTokenSource = null;

		/// <summary>
		/// Selecting a different device re-evaluates UpdateCommand, which is enabled only while a
		/// device is selected.
		/// </summary>
		public DeviceInfoDispObj SelectedDeviceInfo
		{
			get
			{
				return this.selectedDeviceInfo;
			}

			set
			{
				if (this.selectedDeviceInfo != value)
				{
					this.selectedDeviceInfo = value;

					base.RaisePropertyChanged(() => this.SelectedDeviceInfo);
					this.UpdateCommand.RaiseCanExecuteChanged();
				}
			}
		}

	    private RelayCommand viewLoadedCommand = null;

		public RelayCommand ViewLoadedCommand
		{
			get => this.viewLoadedCommand ??
			       (this.viewLoadedCommand = new RelayCommand(async () =>
			       {
				       await this.UpdateDeviceInfoDispObjCollection();
			       }));
		}

		public RelayCommand UpdateCommand
		{
			get => this.updateCommand ?? (this.updateCommand = new RelayCommand(() =>
			{
				// Stops discovery before the blocking update dialog opens, so the search is not
				// left running during the update.
				this.cancellationTokenSource?.Cancel();

				this.ShowUpdateProgressDialog();
			}, () => (this.SelectedDeviceInfo != null)));
		}

		public RelayCommand ExitCommand
		{
			get => this.exitCommand ?? (this.exitCommand = new RelayCommand(() =>
			{
				Application.Current.MainWindow.Close();
			}));
		}

		public RelayCommand RefreshCommand
		{
			get => this.refreshCommand ?? (this.refreshCommand = new RelayCommand(async () =>
			{
				await this.UpdateDeviceInfoDispObjCollection();
			}));
		}

		public RelayCommand InformationCommand
		{
			get => this.informationCommand ?? (this.informationCommand = new RelayCommand(() =>
			{
				var infoDialogService = new LocalFirmUpdateTool.App.Presentation.InformationDialogService();
				infoDialogService.Show();
			}));
		}

		public MainViewModel()
		{
			this.Initialize();
		}

		public void Initialize()
		{
			// The library setup runs before the searcher is constructed.
			DeployLib.SnmpApplicationSettings.Setup(null);

			this.deviceSearcher = new DeployLib.DeviceSearcher();

			try
			{
				// Library debug output is turned on only when logging is enabled in the settings.
				// Any failure here is swallowed so that startup continues.
				if (SettingManager.Instance.SettingFileData.EnableLog)
				{
					DeployLib.SettingDebugger.Setup(
						new DeployLib.DebugOption
						{
							LogLevel = 0,
							DumpRawData = true,
							Output = "debug"
						});
				}
			}
			catch
			{
				// continue
			}
		}

		private async Task UpdateDeviceInfoDispObjCollection()
		{
			// The earlier search is asked to stop before its source is disposed. A fresh source
			// then supplies the token shared by both new searches.
			this.cancellationTokenSource?.Cancel();
			this.cancellationTokenSource?.Dispose();
			this.cancellationTokenSource = new CancellationTokenSource();

			this.DeviceInfoDispObjCollection.Clear();

			base.RaisePropertyChanged(() => this.OneOrMoreDeviceFound);

			// The awaited task completes only after both the network and the USB search tasks have
			// completed.
			await Task.Run(async () =>
			{
				var tasks = new List<Task>();

				// [Search target of network search]
				// Search devices on all subnets
				//  KeyValuePair.key		-> searchTarget (null: all environment)
				//  KeyValuePair.value	-> searchTargetType
				var searchTargetList = new List<KeyValuePair<string, DeployLib.DeviceSearcher.SearchTargetType>>
				{
                    // all subnets
                    new KeyValuePair<string, DeployLib.DeviceSearcher.SearchTargetType>(
						null,
						DeployLib.DeviceSearcher.SearchTargetType.BroadcastAddress)
				};

				// [Network search]
				//  DeployLib.DeviceSearcher.SearchNetwork method
				//  The default wait time for arrival message response is 3000 ms (3 seconds).
				tasks.Add(
					this.deviceSearcher.SearchNetwork(
						(_deviceProfile) =>
						{
							// Results may arrive on background threads, which is why
							// DeviceFoundCallback marshals list changes to the UI dispatcher.
							this.DeviceFoundCallback(_deviceProfile);
						},
						this.cancellationTokenSource.Token,
						searchAddresses: searchTargetList));

				// [USB search]
				// DeployLib.DeviceSearcher.SearchUSB method
				tasks.Add(
					this.deviceSearcher.SearchUSB(
						(_deviceProfile) =>
						{
							this.DeviceFoundCallback(_deviceProfile);
						},
						this.cancellationTokenSource.Token));

				// wait until all searches are over.
				await Task.WhenAll(tasks).ConfigureAwait(continueOnCapturedContext: false);
			});
		}

		private void DeviceFoundCallback(DeployLib.DeviceProfile deviceProfile)
		{
			// Exceptions are logged together with the profile instead of propagating into the
			// search library's callback.
			try
			{
				// Supports only devices that are defined in the settings file.
				if (!SupportDeviceFilteringService.IsSupportedDevice(
					deviceProfile.ModelName, SettingManager.Instance))
				{
					return;
				}

				// When adding to the collection, be sure to use CheckBeginInvokeOnUI
				DispatcherHelper.CheckBeginInvokeOnUI(() =>
				{
					// This check and the Add run together on the UI thread, so two callbacks for
					// an equal profile cannot both pass the check.
					if (this.DeviceInfoDispObjCollection.Any(e => (e.DeviceProfile.Equals(deviceProfile))))
					{
						// Was already added. skip
						return;
					}

					var newDeviceInfo = new DeviceInfoDispObj(deviceProfile);

					this.DeviceInfoDispObjCollection.Add(newDeviceInfo);

					base.RaisePropertyChanged(() => this.OneOrMoreDeviceFound);
				});
			}
			catch (Exception e)
			{
				LogManager.Instance.WriteLog("DeviceFoundCallback Exception : " + e.ToString());
				LogManager.Instance.WriteLog("DeviceProfile : " + deviceProfile.ToString());
			}
		}

		private void ShowUpdateProgressDialog()
		{
			var progressDialogService = new LocalFirmUpdateTool.App.Presentation.UpdateProcessDialogService();
			// Relies on a selected device, which UpdateCommand's can-execute condition guarantees.
			progressDialogService.Show(this.SelectedDeviceInfo.DeviceProfile);
		}

		private RelayCommand updateCommand = null;
		private RelayCommand exitCommand = null;
		private RelayCommand refreshCommand = null;
		private RelayCommand informationCommand = null;

		#region fields

		private DeviceInfoDispObj selectedDeviceInfo = null;

		#endregion
	}
}

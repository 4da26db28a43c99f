using GalaSoft.MvvmLight.Command;
using LocalFirmUpdateTool.App.Presentation;
using LocalFirmUpdateTool.Core.Settings;

namespace LocalFirmUpdateTool.App.ViewModel
{
	/// <summary>
	/// The information dialog: the tool's name and the settings file's version.
	/// </summary>
	public class InformationDialogViewModel : GalaSoft.MvvmLight.ViewModelBase
	{
		private readonly InformationDialogService dialogService;

		private RelayCommand okCommand = null;

		public string Version => SettingManager.Instance.SettingFileData.Version;

		public RelayCommand OkCommand
		{
			get => this.okCommand ?? (this.okCommand = new RelayCommand(() =>
			{
				this.dialogService.Dismiss();
			}));
		}

		public InformationDialogViewModel(InformationDialogService dialogService)
		{
			this.dialogService = dialogService;
		}
	}
}

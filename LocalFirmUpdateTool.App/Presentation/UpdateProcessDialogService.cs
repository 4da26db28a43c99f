/*
 * Opens the update-process view as a modal dialog over the main window. It hands the chosen device
 * profile and this service to the view model, which can close the window through Dismiss.
 */
using LocalFirmUpdateTool.App.ViewModel;
using System.Windows;

namespace LocalFirmUpdateTool.App.Presentation
{
	public class UpdateProcessDialogService
	{
		public void Show(DeployLib.DeviceProfile deviceProfile)
		{
			window = CreateWindow();

			window.DataContext = new UpdateProcessDialogViewModel(this, deviceProfile);
			// ShowDialog blocks until the window closes, so Show returns only after the dialog is
			// gone.
			window.ShowDialog();
		}

		private static System.Windows.Window CreateWindow()
		{
			return new LocalFirmUpdateTool.App.View.UpdateProcessDialogView
			{
				Owner = Application.Current.MainWindow,
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
				ShowInTaskbar = false
			};
		}

		public void Dismiss()
		{
			window?.Close();
		}

		#region fields

		private System.Windows.Window window;

		#endregion
	}
}

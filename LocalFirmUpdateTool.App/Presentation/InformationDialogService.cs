/*
 * Opens the information view as a modal dialog centered over the main window. It passes itself to
 * the view model so the dialog can close its own window through Dismiss.
 */
using LocalFirmUpdateTool.App.ViewModel;
using System.Windows;

namespace LocalFirmUpdateTool.App.Presentation
{
	public class InformationDialogService
	{
		public void Show()
		{
			window = CreateWindow();

			window.DataContext = new InformationDialogViewModel(this);
			window.ShowDialog();
		}

		private static System.Windows.Window CreateWindow()
		{
			return new LocalFirmUpdateTool.App.View.InformationDialogView
			{
				Owner = Application.Current.MainWindow,
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
				ShowInTaskbar = false
			};
		}

		public void Dismiss()
		{
			// Does nothing if Show has not created a window yet.
			window?.Close();
		}

		#region fields

		private System.Windows.Window window;

		#endregion
	}
}

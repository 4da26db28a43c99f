using System.Windows;

namespace LocalFirmUpdateTool.App
{
	public partial class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			// the UI thread's context: where the view models' DispatcherHelper.CheckBeginInvokeOnUI posts
			GalaSoft.MvvmLight.Threading.DispatcherHelper.Initialize();

			new View.MainWindow().Show();
		}
	}
}

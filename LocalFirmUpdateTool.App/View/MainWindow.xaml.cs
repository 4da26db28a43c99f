using System.Windows;
using LocalFirmUpdateTool.App.ViewModel;

namespace LocalFirmUpdateTool.App.View
{
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			((MainViewModel)this.DataContext).ViewLoadedCommand.Execute(null);
		}
	}
}

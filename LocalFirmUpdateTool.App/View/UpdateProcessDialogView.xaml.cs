using System.Windows;

namespace LocalFirmUpdateTool.App.View
{
	public partial class UpdateProcessDialogView : Window
	{
		public UpdateProcessDialogView()
		{
			InitializeComponent();
		}
	}
}

using System.Windows;

namespace LocalFirmUpdateTool.App.View
{
	public partial class InformationDialogView : Window
	{
		public InformationDialogView()
		{
			InitializeComponent();
		}
	}
}

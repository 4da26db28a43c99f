using System.Windows;

namespace LocalFirmUpdateTool.App
{
	public partial class App : Application
	{
	}
}

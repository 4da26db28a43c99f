// Stand-in (not product code) for GalaSoft.MvvmLight's ViewModelBase: the base of the App's view models.
namespace GalaSoft.MvvmLight
{
	public abstract class ViewModelBase : ObservableObject
	{
	}
}

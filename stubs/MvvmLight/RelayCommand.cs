// Stand-in (not product code) for GalaSoft.MvvmLight's RelayCommand: an ICommand running an action,
// enabled while its predicate holds.
using System;
using System.Windows.Input;

namespace GalaSoft.MvvmLight.Command
{
	public class RelayCommand : ICommand
	{
		private readonly Action execute;

		private readonly Func<bool> canExecute;

		public event EventHandler CanExecuteChanged;

		public RelayCommand(Action execute, Func<bool> canExecute = null)
		{
			this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
			this.canExecute = canExecute;
		}

		public bool CanExecute(object parameter)
		{
			return this.canExecute == null || this.canExecute();
		}

		public void Execute(object parameter)
		{
			if (this.CanExecute(parameter))
			{
				this.execute();
			}
		}

		public void RaiseCanExecuteChanged()
		{
			this.CanExecuteChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}

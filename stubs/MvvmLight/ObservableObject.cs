// Stand-in (not product code) for GalaSoft.MvvmLight's ObservableObject: property change notification,
// with the members the App calls only.
using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace GalaSoft.MvvmLight
{
	public class ObservableObject : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>Raises PropertyChanged for the property the expression names (() => this.Name).</summary>
		protected virtual void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
		{
			var member = (MemberExpression)propertyExpression.Body;
			this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(member.Member.Name));
		}
	}
}

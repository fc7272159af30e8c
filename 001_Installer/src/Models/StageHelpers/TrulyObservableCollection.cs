using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Installer.Models.StageHelpers
{
	/// <summary>
	/// ObservableCollection that also reports a property change of any of its items, as a Replace
	/// of that item, so lists bound to it refresh when, for example, an item's IsSelected changes.
	/// </summary>
	public class TrulyObservableCollection<T> : ObservableCollection<T> where T : INotifyPropertyChanged
	{
		public TrulyObservableCollection(IEnumerable<T> items)
		{
			CollectionChanged += TrulyObservableCollection_CollectionChanged;

			// Added one by one, so each item is subscribed through the handler above.
			foreach (T item in items)
			{
				Add(item);
			}
		}

		private void TrulyObservableCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.OldItems != null)
			{
				foreach (INotifyPropertyChanged item in e.OldItems)
				{
					item.PropertyChanged -= Item_PropertyChanged;
				}
			}

			if (e.NewItems != null)
			{
				foreach (INotifyPropertyChanged item in e.NewItems)
				{
					// Removed first, so a Replace raised for the same item does not subscribe it
					// twice.
					item.PropertyChanged -= Item_PropertyChanged;
					item.PropertyChanged += Item_PropertyChanged;
				}
			}
		}

		private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, sender, sender, IndexOf((T)sender)));
		}
	}
}

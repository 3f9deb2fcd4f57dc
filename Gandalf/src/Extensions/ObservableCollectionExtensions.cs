/*
 * An ObservableCollection with a helper that replaces all of its content at once.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Gandalf.Extensions
{	
	public class ObservableCollectionExtensions<T> : ObservableCollection<T>
	{

		#region CTOR

		public ObservableCollectionExtensions (IEnumerable<T> elements)
			: base (elements)
		{
			
		}

		public ObservableCollectionExtensions(T element)
		{
			Add(element);
		}

		public ObservableCollectionExtensions()
		{
			
		}

		#endregion
		
		#region 

		/// <summary>
		/// Clear and each Add raise their own events. The Count, Item[] and Reset notifications at
		/// the end make bound views reread the whole list. A null newContent throws after Clear has
		/// already emptied the collection.
		/// </summary>
		public void SetNewContent (IEnumerable<T> newContent)
		{
			Clear ();

			foreach (var element in newContent)
			{
				Add (element);
			}

			OnPropertyChanged (new PropertyChangedEventArgs ("Count"));
			OnPropertyChanged (new PropertyChangedEventArgs ("Item[]"));
			var reset = new NotifyCollectionChangedEventArgs (NotifyCollectionChangedAction.Reset);
			OnCollectionChanged (reset);
		}

		#endregion
	}
}

/*
 * Groups menu items under a header and footer string ID for MenuViewModel's Groups list, raising
 * property changes so a grouped menu view can rebind.
 */
using System.Collections.ObjectModel;
using MvvmCross.Core.ViewModels;
using Gandalf.Classes;

namespace Gandalf
{
    public class MenuItemGroupViewModel: MvxViewModel
    {
		private StringsIds headerText;
        public StringsIds HeaderText
        {
			get { return this.headerText; }
            set
            {
                // Skips the notification when the new ID equals the current one.
                if (value.Equals(this.headerText))
                    return;

                this.headerText = value;
                this.RaisePropertyChanged(() => HeaderText);
            }
        }

		private StringsIds footerText;
        public StringsIds FooterText
        {
			get { return this.footerText; }
            set
            {
                if (value.Equals(this.footerText))
                    return;

                this.footerText = value;
                this.RaisePropertyChanged(() => FooterText);
            }
        }

        private ObservableCollection<MenuSimpleItemViewModel> items = new ObservableCollection<MenuSimpleItemViewModel>();
        public ObservableCollection<MenuSimpleItemViewModel> Items
        {
            get { return this.items; }
            set
            {
                // Only replacing the collection raises Items; adding or removing items notifies
                // through the ObservableCollection itself, and the list starts empty rather than
                // null.
                if (value == this.items)
                    return;

                this.items = value;
                this.RaisePropertyChanged(() => Items);
            }
        }
    }
}

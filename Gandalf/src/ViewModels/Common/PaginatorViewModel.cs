using Gandalf.Classes;

using MvvmCross.Core.ViewModels;

namespace Gandalf.ViewModels.Common
{
    /**
     * This class handles the paginator logic and it's binding. It will update also the text so it's ready to be shown
     */
    public class PaginatorViewModel : MvxViewModel
    {
        //Current page being shown by the paginator starting on 0 (i.e CurrentPage "0" means first page out of TotalPages)
        private int currentPage;
        /// <summary>
        /// Converts the zero-based CurrentPage into the one-based number shown, so page 0 of 5
        /// reads "1 / 5".
        /// </summary>
        private const int PageOffset = 1;

        public PaginatorViewModel(int totalPages, int currentPage = 0, ColorStyles colorStyle = ColorStyles.Dark)   
        {
            TotalPages = totalPages;
            // PaginatorLabel is still null at this point, so the setter skips its label update;
            // the label is created afterwards with the initial text.
            CurrentPage = currentPage;

            PaginatorLabel = new LabelViewModel()
            {
                Text = PaginatorText,
                FontStyle = SharedThemeManager.GetTheme(colorStyle).FontStyles.BodyCentered
            };
        }

        private StringsIds PaginatorText
        {
            get { return new StringsIds(UITestIDs.PaginatorText, string.Format("{0} / {1}", CurrentPage + PageOffset, TotalPages)); }
        }

        public int CurrentPage
        {
            get { return currentPage; }
            set
            {
                currentPage = value;

                // After construction, every page change rewrites the label text and notifies the
                // binding.
                if (PaginatorLabel != null)
                {
                    PaginatorLabel.Text = PaginatorText;
                    RaisePropertyChanged(()=>PaginatorLabel);
                }
            }
        }

        public int TotalPages { get; private set; }

        public LabelViewModel PaginatorLabel { get; private set; }

        /// <summary>
        /// This changes TotalPages and refreshes the label text.
        /// </summary>
        public void SetTotalPages(int totalPages)
        {
            TotalPages = totalPages;
            PaginatorLabel.Text = PaginatorText;
            RaisePropertyChanged(() => PaginatorLabel);
        }
    }
}

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Obrotro.GarbeVio.Tools.PresentationModel.ViewModel
{
    /// <summary>
    /// A sequence of pages with Back, Next, Finish and Cancel. Back and Next move to the nearest
    /// selectable page before or after the current one and run its SelectedAction; Update runs
    /// every page's UpdateAction and then shows the current page's buttons, with Back and Next
    /// disabled where there is no page to move to.
    /// </summary>
    public sealed class Wizard : INotifyPropertyChanged
    {
        private readonly List<WizardPage> _pages = new List<WizardPage>();
        private WizardPage _currentPage;

        public Wizard()
        {
            BackButton = new WizardCommand(WizardPage.BackText, () => MoveTo(FindSelectablePage(-1)));
            NextButton = new WizardCommand(WizardPage.NextText, () => MoveTo(FindSelectablePage(+1)));
            FinishButton = new WizardCommand(WizardPage.FinishText, Finish);
            CancelButton = new WizardCommand(WizardPage.CancelText, Cancel);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Whether the view shows the list of pages beside the current one (the wizard's view has
        /// no such list: its one user hides it).
        /// </summary>
        public bool IsOrientationPaneVisible { get; set; }

        public ICollection<WizardPage> Pages
        {
            get { return _pages; }
        }

        public WizardPage CurrentPage
        {
            get { return _currentPage; }
            private set
            {
                _currentPage = value;
                OnPropertyChanged("CurrentPage");
            }
        }

        public WizardCommand BackButton { get; private set; }

        public WizardCommand NextButton { get; private set; }

        public WizardCommand FinishButton { get; private set; }

        public WizardCommand CancelButton { get; private set; }

        /// <summary>
        /// Asked when Cancel is pressed; true when the wizard is cancelled.
        /// </summary>
        public Func<Wizard, bool> CancelFunc { get; set; }

        /// <summary>
        /// Enters the first selectable page.
        /// </summary>
        public void Start()
        {
            Update();
            MoveTo(FindSelectablePage(0));
        }

        public void Update()
        {
            foreach (var page in _pages.ToList())
            {
                if (page.UpdateAction != null)
                {
                    page.UpdateAction(page);
                }
            }

            var current = CurrentPage;
            if (current == null)
            {
                return;
            }

            Show(BackButton, current.BackButton, FindSelectablePage(-1) != null);
            Show(NextButton, current.NextButton, FindSelectablePage(+1) != null);
            Show(FinishButton, current.FinishButton, true);
            Show(CancelButton, current.CancelButton, true);
        }

        private static void Show(WizardButton shown, WizardButton pageButton, bool canMove)
        {
            shown.Text = pageButton.Text;
            shown.IsVisible = pageButton.IsVisible;
            shown.IsEnabled = pageButton.IsEnabled && canMove;
        }

        /// <summary>
        /// The nearest selectable page in the direction (-1 back, +1 on) from the current page; with
        /// 0, the first selectable page. Null when there is none.
        /// </summary>
        private WizardPage FindSelectablePage(int direction)
        {
            var pages = _pages.ToList();
            int index = direction == 0 ? 0 : pages.IndexOf(CurrentPage) + direction;
            int step = direction == 0 ? 1 : direction;
            for (; index >= 0 && index < pages.Count; index += step)
            {
                if (pages[index].IsSelectable)
                {
                    return pages[index];
                }
            }
            return null;
        }

        private void MoveTo(WizardPage page)
        {
            if (page == null)
            {
                return;
            }

            CurrentPage = page;
            if (page.SelectedAction != null)
            {
                page.SelectedAction(page);
            }
            Update();
        }

        private void Finish()
        {
            var page = CurrentPage;
            if (page != null && page.FinishFunc != null)
            {
                page.FinishFunc(page);
            }
        }

        private void Cancel()
        {
            if (CancelFunc != null)
            {
                CancelFunc(this);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

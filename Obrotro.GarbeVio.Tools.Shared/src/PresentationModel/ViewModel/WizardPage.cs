using System;

namespace Obrotro.GarbeVio.Tools.PresentationModel.ViewModel
{
    /// <summary>
    /// A page of a Wizard: its instruction text, its content (made by ContentFunc the first time it
    /// is shown), its buttons, and the actions the wizard runs for it: UpdateAction on every
    /// Update, SelectedAction when the page is entered, FinishFunc when Finish is pressed on it.
    /// Pages that are not selectable are skipped. Finish shows only on pages that show it.
    /// </summary>
    public class WizardPage
    {
        internal const string BackText = "< _Back";
        internal const string NextText = "_Next >";
        internal const string FinishText = "_Finish";
        internal const string CancelText = "Cancel";

        private object _content;

        public WizardPage()
        {
            IsSelectable = true;
            BackButton = new WizardButton(BackText);
            NextButton = new WizardButton(NextText);
            FinishButton = new WizardButton(FinishText) { IsVisible = false };
            CancelButton = new WizardButton(CancelText);
        }

        public string Name { get; set; }

        public string InstructionText { get; set; }

        public bool IsSelectable { get; set; }

        public Func<WizardPage, object> ContentFunc { get; set; }

        public Action<WizardPage> UpdateAction { get; set; }

        public Action<WizardPage> SelectedAction { get; set; }

        public Func<WizardPage, bool> FinishFunc { get; set; }

        public WizardButton BackButton { get; private set; }

        public WizardButton NextButton { get; private set; }

        public WizardButton FinishButton { get; private set; }

        public WizardButton CancelButton { get; private set; }

        /// <summary>
        /// The page's content, made once by ContentFunc when first asked for.
        /// </summary>
        public object Content
        {
            get
            {
                if (_content == null && ContentFunc != null)
                {
                    _content = ContentFunc(this);
                }
                return _content;
            }
        }
    }
}

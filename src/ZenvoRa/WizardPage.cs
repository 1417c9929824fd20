using System.Windows.Forms;

namespace ZenvoRa
{
    /// <summary>
    /// A page of WizardForm. WizardForm calls these members as it moves between pages.
    /// </summary>
    public class WizardPage : UserControl
    {
        /// <summary>
        /// The WizardForm that hosts this page.
        /// </summary>
        protected WizardForm GetWizard()
        {
            return (WizardForm)ParentForm;
        }

        /// <summary>
        /// Called before the page is shown. Returning false keeps the current page.
        /// </summary>
        public virtual bool OnSetActive()
        {
            return true;
        }

        /// <summary>
        /// Called before the page is left. Returning false keeps it.
        /// </summary>
        public virtual bool OnKillActive()
        {
            return true;
        }

        /// <summary>
        /// Returns the name of the page to go to, WizardForm.NextPage for the next one or
        /// WizardForm.NoPageChange to stay.
        /// </summary>
        public virtual string OnWizardNext()
        {
            return WizardForm.NextPage;
        }

        /// <summary>
        /// Returns the name of the page to go to, WizardForm.NextPage for the previous one or
        /// WizardForm.NoPageChange to stay.
        /// </summary>
        public virtual string OnWizardBack()
        {
            return WizardForm.NextPage;
        }

        /// <summary>
        /// Called on Finish. Returning true lets the wizard close.
        /// </summary>
        public virtual bool OnWizardFinish()
        {
            return true;
        }
    }
}

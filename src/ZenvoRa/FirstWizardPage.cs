/*
 * Opening wizard page: shows one fixed explanatory label and, when activated, asks the hosting
 * wizard for the Next button alone, so there is no Back or Finish here.
 */
using System.Windows.Forms;

namespace ZenvoRa
{
    public partial class FirstWizardPage : WizardPage
    {
        private System.ComponentModel.Container components;

        public FirstWizardPage()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(10, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(471, 120);
            this.label1.TabIndex = 0;
            this.label1.Text = "This wizard signs an add-in file with a digital certificate.\n\n" +
                "Choose the add-in file, see the signatures it already has, then choose the certificate " +
                "and where to save the signed file.\n\nClick Next to continue.";
            // 
            // FirstWizardPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label1);
            this.Name = "FirstWizardPage";
            this.Size = new System.Drawing.Size(497, 313);
            this.ResumeLayout(false);

        }

        internal Label label1;

        public override bool OnSetActive()
        {
            GetWizard().SetWizardButtons(WizardButton.Next);
            return true;
        }
    }
}

/*
 * Wizard page that takes the path of the add-in file to sign, typed or browsed. Moving on stores
 * the path in SignAddInHandler's shared state and resets its package state. The signed test then
 * picks ThirdWizardPage or LastWizardPage as the next page.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace ZenvoRa
{
    public partial class SecondWizardPage : WizardPage
    {
        private System.ComponentModel.Container components;

        public SecondWizardPage()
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
            this.m_fileTextBox = new System.Windows.Forms.TextBox();
            this.m_browseButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(10, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(471, 26);
            this.label1.TabIndex = 0;
            this.label1.Text = "Choose the add-in file to sign:";
            // 
            // m_fileTextBox
            // 
            this.m_fileTextBox.Location = new System.Drawing.Point(17, 62);
            this.m_fileTextBox.Name = "m_fileTextBox";
            this.m_fileTextBox.Size = new System.Drawing.Size(370, 20);
            this.m_fileTextBox.TabIndex = 1;
            // 
            // m_browseButton
            // 
            this.m_browseButton.Location = new System.Drawing.Point(396, 60);
            this.m_browseButton.Name = "m_browseButton";
            this.m_browseButton.Size = new System.Drawing.Size(85, 24);
            this.m_browseButton.TabIndex = 2;
            this.m_browseButton.Text = "Browse...";
            this.m_browseButton.UseVisualStyleBackColor = true;
            this.m_browseButton.Click += new System.EventHandler(this.m_browseButton_Click);
            // 
            // SecondWizardPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_browseButton);
            this.Controls.Add(this.m_fileTextBox);
            this.Controls.Add(this.label1);
            this.Name = "SecondWizardPage";
            this.Size = new System.Drawing.Size(497, 313);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        internal Label label1;
        private TextBox m_fileTextBox;
        private Button m_browseButton;

        public override bool OnSetActive()
        {
            GetWizard().SetWizardButtons(WizardButton.Back | WizardButton.Next);
            return true;
        }

        /// <summary>
        /// Stays on this page while the file does not exist. A signed file leads to the signatures
        /// page, any other to the last page.
        /// </summary>
        public override string OnWizardNext()
        {
            if (!File.Exists(m_fileTextBox.Text))
            {
                SignAddInHandler.OutputMsg(SignAddInHandler.GetString("FileNotExist"));
                return WizardForm.NoPageChange;
            }
            SignAddInHandler.SetSourceFileName(m_fileTextBox.Text);
            // Runs after the new name is stored and before the signed check, so that check follows
            // the reset for the file just chosen.
            SignAddInHandler.ResetPackageState();
            // NextPage is the page after this one in the wizard's order. LastWizardPage's
            // OnWizardBack repeats this IsPackageSigned() == 1 test to choose where Back goes.
            return SignAddInHandler.IsPackageSigned() == 1 ? WizardForm.NextPage : "LastWizardPage";
        }

        private void m_browseButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "All files (*.*)|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    m_fileTextBox.Text = dialog.FileName;
            }
        }
    }
}

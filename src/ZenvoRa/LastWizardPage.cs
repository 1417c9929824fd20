/*
 * Final wizard page, where the user picks a certificate and the path for the signed add-in, then
 * Finish passes everything to SignAddInHandler.SignAddIn. A certificate picked from the store is
 * kept in SignAddInHandler's shared state through SetX509Cert and GetX509Cert. The certificate
 * file, its password and the result path stay only in this page's text boxes. Each activation
 * resets the result path to the source file name that SecondWizardPage stored, so an earlier edit
 * of it is lost on re-entry.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;

namespace ZenvoRa
{
    public partial class LastWizardPage : WizardPage
    {
        private System.ComponentModel.Container components;

        public LastWizardPage()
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
            this.m_storeButton = new System.Windows.Forms.Button();
            this.m_certificateLabel = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.m_certificateFileTextBox = new System.Windows.Forms.TextBox();
            this.m_certificateBrowseButton = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.m_passwordTextBox = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.m_resultTextBox = new System.Windows.Forms.TextBox();
            this.m_resultBrowseButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(10, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(471, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Choose a certificate from your store:";
            // 
            // m_storeButton
            // 
            this.m_storeButton.Location = new System.Drawing.Point(17, 45);
            this.m_storeButton.Name = "m_storeButton";
            this.m_storeButton.Size = new System.Drawing.Size(126, 24);
            this.m_storeButton.TabIndex = 1;
            this.m_storeButton.Text = "Select Certificate...";
            this.m_storeButton.UseVisualStyleBackColor = true;
            this.m_storeButton.Click += new System.EventHandler(this.m_storeButton_Click);
            // 
            // m_certificateLabel
            // 
            this.m_certificateLabel.Location = new System.Drawing.Point(152, 50);
            this.m_certificateLabel.Name = "m_certificateLabel";
            this.m_certificateLabel.Size = new System.Drawing.Size(329, 20);
            this.m_certificateLabel.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(10, 90);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(471, 20);
            this.label2.TabIndex = 3;
            this.label2.Text = "Or a certificate file and its password:";
            // 
            // m_certificateFileTextBox
            // 
            this.m_certificateFileTextBox.Location = new System.Drawing.Point(17, 115);
            this.m_certificateFileTextBox.Name = "m_certificateFileTextBox";
            this.m_certificateFileTextBox.Size = new System.Drawing.Size(370, 20);
            this.m_certificateFileTextBox.TabIndex = 4;
            // 
            // m_certificateBrowseButton
            // 
            this.m_certificateBrowseButton.Location = new System.Drawing.Point(396, 113);
            this.m_certificateBrowseButton.Name = "m_certificateBrowseButton";
            this.m_certificateBrowseButton.Size = new System.Drawing.Size(85, 24);
            this.m_certificateBrowseButton.TabIndex = 5;
            this.m_certificateBrowseButton.Text = "Browse...";
            this.m_certificateBrowseButton.UseVisualStyleBackColor = true;
            this.m_certificateBrowseButton.Click += new System.EventHandler(this.m_certificateBrowseButton_Click);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(17, 148);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(73, 20);
            this.label3.TabIndex = 6;
            this.label3.Text = "Password:";
            // 
            // m_passwordTextBox
            // 
            this.m_passwordTextBox.Location = new System.Drawing.Point(96, 145);
            this.m_passwordTextBox.Name = "m_passwordTextBox";
            this.m_passwordTextBox.Size = new System.Drawing.Size(200, 20);
            this.m_passwordTextBox.TabIndex = 7;
            this.m_passwordTextBox.UseSystemPasswordChar = true;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(10, 195);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(471, 20);
            this.label4.TabIndex = 8;
            this.label4.Text = "Save the signed add-in file as:";
            // 
            // m_resultTextBox
            // 
            this.m_resultTextBox.Location = new System.Drawing.Point(17, 220);
            this.m_resultTextBox.Name = "m_resultTextBox";
            this.m_resultTextBox.Size = new System.Drawing.Size(370, 20);
            this.m_resultTextBox.TabIndex = 9;
            // 
            // m_resultBrowseButton
            // 
            this.m_resultBrowseButton.Location = new System.Drawing.Point(396, 218);
            this.m_resultBrowseButton.Name = "m_resultBrowseButton";
            this.m_resultBrowseButton.Size = new System.Drawing.Size(85, 24);
            this.m_resultBrowseButton.TabIndex = 10;
            this.m_resultBrowseButton.Text = "Browse...";
            this.m_resultBrowseButton.UseVisualStyleBackColor = true;
            this.m_resultBrowseButton.Click += new System.EventHandler(this.m_resultBrowseButton_Click);
            // 
            // LastWizardPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_resultBrowseButton);
            this.Controls.Add(this.m_resultTextBox);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.m_passwordTextBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.m_certificateBrowseButton);
            this.Controls.Add(this.m_certificateFileTextBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.m_certificateLabel);
            this.Controls.Add(this.m_storeButton);
            this.Controls.Add(this.label1);
            this.Name = "LastWizardPage";
            this.Size = new System.Drawing.Size(497, 313);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        internal Label label1;
        private Button m_storeButton;
        private Label m_certificateLabel;
        internal Label label2;
        private TextBox m_certificateFileTextBox;
        private Button m_certificateBrowseButton;
        internal Label label3;
        private TextBox m_passwordTextBox;
        internal Label label4;
        private TextBox m_resultTextBox;
        private Button m_resultBrowseButton;

        /// <summary>
        /// The result file starts as the add-in file itself.
        /// </summary>
        public override bool OnSetActive()
        {
            GetWizard().SetWizardButtons(WizardButton.Back | WizardButton.Finish);
            m_resultTextBox.Text = SignAddInHandler.GetSourceFileName();
            return true;
        }

        public override string OnWizardBack()
        {
            // Only IsPackageSigned() == 1 leads back to ThirdWizardPage. Any other value skips it,
            // matching the same test SecondWizardPage used to jump here.
            return SignAddInHandler.IsPackageSigned() == 1 ? "ThirdWizardPage" : "SecondWizardPage";
        }

        /// <summary>
        /// Signs with the certificate file when one is given, else with the certificate picked from
        /// the store. SignAddIn reports the outcome itself.
        /// </summary>
        public override bool OnWizardFinish()
        {
            SignAddInHandler.SignAddIn(SignAddInHandler.GetSourceFileName(), m_resultTextBox.Text,
                SignAddInHandler.GetX509Cert(), Handle, m_certificateFileTextBox.Text, m_passwordTextBox.Text);
            return true;
        }

        private void m_storeButton_Click(object sender, EventArgs e)
        {
            X509Certificate2 certificate = SignAddInHandler.GetCertificate(Handle);
            SignAddInHandler.SetX509Cert(certificate);
            // When GetCertificate returns null, the label is cleared and the null is still stored,
            // dropping any certificate chosen before.
            m_certificateLabel.Text = certificate != null ? certificate.Subject : "";
        }

        private void m_certificateBrowseButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Certificate files (*.pfx;*.p12)|*.pfx;*.p12|All files (*.*)|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    m_certificateFileTextBox.Text = dialog.FileName;
            }
        }

        private void m_resultBrowseButton_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                // The dialog opens on the current result path, which OnSetActive set to the source
                // file unless the user changed it.
                dialog.FileName = m_resultTextBox.Text;
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    m_resultTextBox.Text = dialog.FileName;
            }
        }
    }
}

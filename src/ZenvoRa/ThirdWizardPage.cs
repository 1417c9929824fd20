/*
 * Wizard page that lists the digital signatures already on the source file, shows the signing
 * time, trust and validity of the chosen signer, opens its certificate, and can remove all
 * signatures. OnSetActive reloads m_sigCol each time the page is shown and resets m_index to 0.
 * The combo box holds the signers in the same order as m_sigCol, so a combo index is also a
 * collection index. Removing the signatures clears the list and disables the controls until the
 * next activation.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using ESRI.ArcGIS.Desktop.Signing;
using System.Collections.ObjectModel;


namespace ZenvoRa
{
    public partial class ThirdWizardPage : WizardPage
    {
        
        /// <summary>
        /// Signatures read in OnSetActive, in the same order as the combo box entries.
        /// </summary>
        internal ReadOnlyCollection<ESRI.ArcGIS.Desktop.Signing.DigitalSignature> m_sigCol;
        /// <summary>
        /// Position of the shown signature in both m_sigCol and the combo box.
        /// </summary>
        internal int m_index;

        private System.ComponentModel.Container components;

        public ThirdWizardPage()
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
            this.label2 = new System.Windows.Forms.Label();
            this.m_signedByComboBox = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.m_SignedDate = new System.Windows.Forms.Label();
            this.m_showCertificateButton = new System.Windows.Forms.Button();
            this.m_deleteCertificateButton = new System.Windows.Forms.Button();
            this.m_trustedCheckBox = new System.Windows.Forms.CheckBox();
            this.m_validCheckBox = new System.Windows.Forms.CheckBox();
            this.label4 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(10, 20);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(471, 26);
            this.label1.TabIndex = 0;
            this.label1.Text = "This file already contains one or more digital signatures.";
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(17, 64);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(73, 24);
            this.label2.TabIndex = 1;
            this.label2.Text = "Signed By:";
            // 
            // m_signedByComboBox
            // 
            this.m_signedByComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_signedByComboBox.FormattingEnabled = true;
            this.m_signedByComboBox.Location = new System.Drawing.Point(108, 62);
            this.m_signedByComboBox.Name = "m_signedByComboBox";
            this.m_signedByComboBox.Size = new System.Drawing.Size(305, 21);
            this.m_signedByComboBox.TabIndex = 2;
            this.m_signedByComboBox.SelectionChangeCommitted += new System.EventHandler(this.m_signedByComboBox_SelectionChangeCommitted);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(17, 114);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(82, 28);
            this.label3.TabIndex = 3;
            this.label3.Text = "Signed date:";
            // 
            // m_SignedDate
            // 
            this.m_SignedDate.Location = new System.Drawing.Point(111, 114);
            this.m_SignedDate.Name = "m_SignedDate";
            this.m_SignedDate.Size = new System.Drawing.Size(120, 27);
            this.m_SignedDate.TabIndex = 4;
            // 
            // m_showCertificateButton
            // 
            this.m_showCertificateButton.Location = new System.Drawing.Point(286, 111);
            this.m_showCertificateButton.Name = "m_showCertificateButton";
            this.m_showCertificateButton.Size = new System.Drawing.Size(126, 30);
            this.m_showCertificateButton.TabIndex = 5;
            this.m_showCertificateButton.Text = "Show Certificate";
            this.m_showCertificateButton.UseVisualStyleBackColor = true;
            this.m_showCertificateButton.Click += new System.EventHandler(this.m_showCertificateButton_Click);
            // 
            // m_deleteCertificateButton
            // 
            this.m_deleteCertificateButton.Location = new System.Drawing.Point(286, 189);
            this.m_deleteCertificateButton.Name = "m_deleteCertificateButton";
            this.m_deleteCertificateButton.Size = new System.Drawing.Size(126, 30);
            this.m_deleteCertificateButton.TabIndex = 5;
            this.m_deleteCertificateButton.Text = "Remove All Signatures";
            this.m_deleteCertificateButton.UseVisualStyleBackColor = true;
            this.m_deleteCertificateButton.Click += new System.EventHandler(this.m_deleteCertificateButton_Click);
            // 
            // m_trustedCheckBox
            // 
            this.m_trustedCheckBox.AutoCheck = false;
            this.m_trustedCheckBox.AutoSize = true;
            this.m_trustedCheckBox.Location = new System.Drawing.Point(115, 169);
            this.m_trustedCheckBox.Name = "m_trustedCheckBox";
            this.m_trustedCheckBox.Size = new System.Drawing.Size(105, 17);
            this.m_trustedCheckBox.TabIndex = 6;
            this.m_trustedCheckBox.Text = "Source is trusted";
            this.m_trustedCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_validCheckBox
            // 
            this.m_validCheckBox.AutoCheck = false;
            this.m_validCheckBox.AutoSize = true;
            this.m_validCheckBox.Location = new System.Drawing.Point(115, 199);
            this.m_validCheckBox.Name = "m_validCheckBox";
            this.m_validCheckBox.Size = new System.Drawing.Size(106, 17);
            this.m_validCheckBox.TabIndex = 7;
            this.m_validCheckBox.Text = "Signature is valid";
            this.m_validCheckBox.UseVisualStyleBackColor = true;
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(24, 243);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(387, 31);
            this.label4.TabIndex = 8;
            this.label4.Text = "Click Next if you want to add another digital signature.";
            // 
            // ThirdWizardPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label4);
            this.Controls.Add(this.m_validCheckBox);
            this.Controls.Add(this.m_trustedCheckBox);
            this.Controls.Add(this.m_showCertificateButton);
            this.Controls.Add(this.m_deleteCertificateButton);
            this.Controls.Add(this.m_SignedDate);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.m_signedByComboBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Name = "ThirdWizardPage";
            this.Size = new System.Drawing.Size(497, 313);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        internal Label label1;
        private Label label2;
        private ComboBox m_signedByComboBox;
        private Label label3;
        private Label m_SignedDate;
        private Button m_showCertificateButton;
        private Button m_deleteCertificateButton;
        private CheckBox m_trustedCheckBox;
        private CheckBox m_validCheckBox;
        internal Label label4;

        /// <summary>
        /// Reads the signatures of the source file, lists their signers and shows the first. The
        /// controls that Remove All Signatures disabled are enabled again.
        /// </summary>
        public override bool OnSetActive()
        {
            // WizardButton values are distinct bits, so OR-ing them enables both Back and Next.
            GetWizard().SetWizardButtons(WizardButton.Back | WizardButton.Next);
            // Reloaded on every activation, so returning to the page shows the file's current
            // signatures.
            m_sigCol = SignAddInHandler.GetSignature(SignAddInHandler.GetSourceFileName());
            // Cleared before refilling so entries don't pile up across activations.
            m_signedByComboBox.Items.Clear();
            foreach (DigitalSignature signature in m_sigCol)
                m_signedByComboBox.Items.Add(signature.Signer);
            m_signedByComboBox.Enabled = true;
            m_showCertificateButton.Enabled = true;
            m_deleteCertificateButton.Enabled = true;
            m_trustedCheckBox.Enabled = true;
            m_validCheckBox.Enabled = true;
            label1.Text = "This file already contains one or more digital signatures.";
            m_index = 0;
            // Setting SelectedIndex from code doesn't raise SelectionChangeCommitted, so
            // ShowSignature is called directly; index 0 needs at least one signature in the list.
            m_signedByComboBox.SelectedIndex = m_index;
            ShowSignature();
            return true;
        }

        private void m_signedByComboBox_SelectionChangeCommitted(object sender, EventArgs e)
        {
            m_index = m_signedByComboBox.SelectedIndex;
            ShowSignature();
        }

        private void ShowSignature()
        {
            DigitalSignature signature = m_sigCol[m_index];
            // "g" is the current culture's short date plus short time pattern.
            m_SignedDate.Text = signature.SigningTime.ToString("g");
            // The check boxes have AutoCheck off, so they only mirror the signature and can't be
            // toggled by a click.
            m_trustedCheckBox.Checked = signature.IsTrusted;
            m_validCheckBox.Checked = signature.IsValid;
        }

        private void m_showCertificateButton_Click(object sender, EventArgs e)
        {
            // The page's window handle is passed so the certificate dialog has this page as its
            // owner.
            // This throws if m_index is out of range or m_sigCol is unset.
            m_sigCol[m_index].ShowCertificate(Handle);

        }

        private void m_deleteCertificateButton_Click(object sender, EventArgs e)
        {
            DialogResult deleteResult = MessageBox.Show(SignAddInHandler.GetString("RemoveAllSigWarning"), SignAddInHandler.GetString("AppName"), MessageBoxButtons.YesNo);
            if (deleteResult == DialogResult.Yes)
            {
                SignAddInHandler.RemoveAllSignatures(SignAddInHandler.GetSourceFileName());
                SignAddInHandler.ResetPackageState();
                //Update the third page
                m_signedByComboBox.Items.Clear();
                // m_sigCol and m_index are left unchanged; disabling the controls keeps them from
                // being read until OnSetActive reloads them.
                m_signedByComboBox.Enabled = false;
                m_showCertificateButton.Enabled = false;
                m_deleteCertificateButton.Enabled = false;
                m_trustedCheckBox.Enabled = false;
                m_trustedCheckBox.Checked = false;
                m_validCheckBox.Enabled = false;
                m_validCheckBox.Checked = false;

                label1.Text = "This file is not digitally signed.";
                m_SignedDate.Text = "";
            }
        }
    }
}

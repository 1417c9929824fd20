/*
 * Hosts a multi-page wizard dialog: the constructor adds four pages as child controls, and
 * OnControlAdded hides each one, sizes it and records it in order. Only one page is visible at a
 * time. Back, Next and Finish ask the current page first; OnWizardBack and OnWizardNext return a
 * page name, "" for the adjacent page, or null to stay. ActivatePage then asks the old page to
 * leave and the new one to accept before switching. Pages use SetWizardButtons to choose which
 * buttons show and work.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZenvoRa
{
  public class WizardForm : Form
  {
    #region Constructor

    public WizardForm()
    {
      try
      {
        //
        // Required for Windows Form Designer support
        //
        InitializeComponent();

        // Finish sits where Next is, because SetWizardButtons shows only one of the two at a time.
        m_finishButton.Location = m_nextButton.Location;

        this.Controls.AddRange(new Control[] 
                              { 
                                new FirstWizardPage(),
                                new SecondWizardPage(),
                                new ThirdWizardPage(),
                                new LastWizardPage()
                              });
      }
      catch
      {
        // If building the form fails, it is disposed before the exception is passed on.
        base.Dispose(true);
        throw;
      }
    }

    #endregion

    #region Public members

    /// <summary>
    /// Values a page returns from OnWizardNext or OnWizardBack: NextPage ("") moves to the adjacent
    /// page, and NoPageChange (null) stays on the current one.
    /// </summary>
    public static string NextPage = "";
    public static string NoPageChange = null;
    public void SetFinishText(string text)
    {
      m_finishButton.Text = text;
    }

    /// <summary>
    /// Back enables Back and Next enables Next. Finish or DisabledFinish replaces Next with Finish,
    /// and DisabledFinish also disables Finish. For example, Next | Finish gives Back off, Next
    /// enabled but hidden, and Finish shown and enabled.
    /// </summary>
    public void SetWizardButtons(WizardButton flags)
    {
      //Set Back enabled to true / false...
      m_backButton.Enabled = (flags & WizardButton.Back) != 0;

      //Set Next to true or false
      m_nextButton.Enabled = (flags & WizardButton.Next) != 0;

      //Show Next?
      WizardButton finishFlags = flags & (WizardButton.Finish | WizardButton.DisabledFinish);
      m_nextButton.Visible = finishFlags == 0;

      //Set Finish to true or false
      m_finishButton.Enabled = (flags & WizardButton.DisabledFinish) == 0;

      //Show Finish?
      m_finishButton.Visible = finishFlags != 0;

      //If we are showing finish, then that is the AcceptButton, otherwise it's next...
      AcceptButton = m_finishButton.Visible ? (IButtonControl)m_finishButton : m_nextButton;
    }

    #endregion

    #region Overridden methods

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        try
        {
          if (components != null)
            components.Dispose();
        }
        finally
        {
          base.Dispose(true);
        }
      }
      else
      {
        base.Dispose(false);
      }
    }

    #endregion

    #region Private members

    private List<WizardPage> m_pages = new List<WizardPage>();
    /// <summary>
    /// Index into m_pages of the current page, or -1 when no page has been added.
    /// </summary>
    private int m_selectedIndex = -1;

    protected Button m_backButton;
    protected Button m_nextButton;
    protected Button m_cancelButton;
    protected Button m_finishButton;
    protected GroupBox m_separator;
    private System.ComponentModel.Container components;

    /// <summary>
    /// The old page's OnKillActive can stop the switch. If the new page's OnSetActive refuses, the
    /// old page stays visible and selected, though it has already been told to leave. An index
    /// outside m_pages throws.
    /// </summary>
    private void ActivatePage(int newIndex)
    {
      if ((newIndex >= 0) && (newIndex < m_pages.Count))
      {
        WizardPage oldPage = null;

        if (m_selectedIndex != -1)
        {
          oldPage = m_pages[m_selectedIndex];

          if (!oldPage.OnKillActive())
            return;
        }

        WizardPage newPage = m_pages[newIndex];

        if (newPage.OnSetActive())
        {
          m_selectedIndex = newIndex;

          if (oldPage != null)
            oldPage.Visible = false;

          newPage.Visible = true;
          newPage.Focus();
        }
      }
      else
        throw new ArgumentOutOfRangeException();
    }

    private void OnClickBack(object sender, EventArgs e)
    {
      if (m_selectedIndex != -1)
      {
        string requestedPage = m_pages[m_selectedIndex].OnWizardBack();
        if (requestedPage != null)
        {
          if (string.Compare(requestedPage, "", false) == 0)
          {
            if (m_selectedIndex - 1 >= 0)
              ActivatePage(m_selectedIndex - 1);
          }
          else
          {
            foreach (WizardPage page in m_pages)
            {
              // Back matches page names ignoring case, while Next matches them with case. With no
              // break, every page with a matching name is activated in turn.
              if (string.Compare(page.Name, requestedPage, true) == 0)
              {
                ActivatePage(m_pages.IndexOf(page));
              }
            }
          }
        }
      }
    }

    private void OnClickCancel(object sender, EventArgs e)
    {
      Close();
    }

    private void OnClickFinish(object sender, EventArgs e)
    {
      if (m_selectedIndex != -1)
      {
        WizardPage page = m_pages[m_selectedIndex];

        // The form is hidden before OnWizardFinish runs. It closes only if both OnWizardFinish and
        // OnKillActive return true; otherwise it is shown again.
        Hide();

        if (page.OnWizardFinish() && page.OnKillActive())
          Close();
        else
          Show();
      }
    }

    private void OnClickNext(object sender, EventArgs e)
    {
      if (m_selectedIndex != -1)
      {
        string requestedPage = m_pages[m_selectedIndex].OnWizardNext();
        if (requestedPage != null)
        {
          if (string.Compare(requestedPage, "", false) == 0)
          {
            if (m_selectedIndex + 1 < m_pages.Count)
              ActivatePage(m_selectedIndex + 1);
          }
          else
          {
            foreach (WizardPage page in m_pages)
            {
              if (string.Compare(page.Name, requestedPage) == 0)
              {
                ActivatePage(m_pages.IndexOf(page));
              }
            }
          }
        }
      }
    }

    private void WizardForm_Load(object sender, EventArgs e)
    {
    }

    protected override void OnControlAdded(ControlEventArgs e)
    {
      base.OnControlAdded(e);

      WizardPage page = e.Control as WizardPage;
      if (page != null)
      {
        page.Visible = false;
        page.Location = new Point(0, 0);
        // Pages fill the area above the separator, which starts at Y 310. The form's outer width
        // includes its borders.
        page.Size = new Size(this.Width, m_separator.Location.Y);
        m_pages.Add(page);

        // The first page added becomes selected without being activated. OnLoad's ActivatePage(0)
        // therefore calls OnKillActive on that same page first, and no page is shown if it
        // refuses.
        if (m_selectedIndex == -1)
          m_selectedIndex = 0;
      }
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);

      // Activation waits until load, after all pages have been added.
      if (m_pages.Count > 0)
        ActivatePage(0);
    }

    private void InitializeComponent()
    {
      this.m_backButton = new System.Windows.Forms.Button();
      this.m_nextButton = new System.Windows.Forms.Button();
      this.m_cancelButton = new System.Windows.Forms.Button();
      this.m_finishButton = new System.Windows.Forms.Button();
      this.m_separator = new System.Windows.Forms.GroupBox();
      this.SuspendLayout();
      // 
      // m_backButton
      // 
      this.m_backButton.Location = new System.Drawing.Point(251, 324);
      this.m_backButton.Name = "m_backButton";
      this.m_backButton.Size = new System.Drawing.Size(75, 23);
      this.m_backButton.TabIndex = 13;
      this.m_backButton.Text = "< &Back";
      this.m_backButton.Click += new System.EventHandler(this.OnClickBack);
      // 
      // m_nextButton
      // 
      this.m_nextButton.Location = new System.Drawing.Point(326, 324);
      this.m_nextButton.Name = "m_nextButton";
      this.m_nextButton.Size = new System.Drawing.Size(75, 23);
      this.m_nextButton.TabIndex = 14;
      this.m_nextButton.Text = "&Next >";
      this.m_nextButton.Click += new System.EventHandler(this.OnClickNext);
      // 
      // m_cancelButton
      // 
      this.m_cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.m_cancelButton.Location = new System.Drawing.Point(411, 324);
      this.m_cancelButton.Name = "m_cancelButton";
      this.m_cancelButton.Size = new System.Drawing.Size(75, 23);
      this.m_cancelButton.TabIndex = 16;
      this.m_cancelButton.Text = "Cancel";
      this.m_cancelButton.Click += new System.EventHandler(this.OnClickCancel);
      // 
      // m_finishButton
      // 
      this.m_finishButton.Location = new System.Drawing.Point(9, 324);
      this.m_finishButton.Name = "m_finishButton";
      this.m_finishButton.Size = new System.Drawing.Size(75, 23);
      this.m_finishButton.TabIndex = 15;
      this.m_finishButton.Text = "&Finish";
      this.m_finishButton.Visible = false;
      this.m_finishButton.Click += new System.EventHandler(this.OnClickFinish);
      // 
      // m_separator
      // 
      this.m_separator.Location = new System.Drawing.Point(-1, 310);
      this.m_separator.Name = "m_separator";
      this.m_separator.Size = new System.Drawing.Size(499, 2);
      this.m_separator.TabIndex = 12;
      this.m_separator.TabStop = false;
      // 
      // WizardForm
      // 
      this.AcceptButton = this.m_nextButton;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.m_cancelButton;
      this.ClientSize = new System.Drawing.Size(497, 360);
      this.Controls.Add(this.m_backButton);
      this.Controls.Add(this.m_nextButton);
      this.Controls.Add(this.m_cancelButton);
      this.Controls.Add(this.m_finishButton);
      this.Controls.Add(this.m_separator);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "WizardForm";
      this.ShowInTaskbar = false;
      this.Text = "Esri Digital Signature Wizard";
      this.ResumeLayout(false);
      this.Load += new System.EventHandler(this.WizardForm_Load);
    }
    #endregion
  }
}

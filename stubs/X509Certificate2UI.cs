// Stand-in for X509Certificate2UI and X509SelectionFlag of System.Security.dll, whose Mono versions
// throw NotImplementedException: plain Windows Forms dialogs in place of the system's.
using System.Windows.Forms;

namespace System.Security.Cryptography.X509Certificates
{
  public enum X509SelectionFlag
  {
    SingleSelection,
  }

  public static class X509Certificate2UI
  {
    /// <summary>
    /// Shows a message box with subject, issuer, validity dates and thumbprint, in place of the
    /// system certificate dialog the library opens.
    /// </summary>
    public static void DisplayCertificate(X509Certificate2 certificate, IntPtr hwndParent)
    {
      MessageBox.Show(Control.FromHandle(hwndParent),
        "Subject: " + certificate.Subject + "\nIssuer: " + certificate.Issuer +
        "\nValid from: " + certificate.NotBefore + "\nValid to: " + certificate.NotAfter +
        "\nThumbprint: " + certificate.Thumbprint, "Certificate");
    }

    /// <summary>
    /// Lists the certificates by subject under the message; OK returns the one selected, Cancel an
    /// empty collection.
    /// </summary>
    public static X509Certificate2Collection SelectFromCollection(X509Certificate2Collection certificates,
      string title, string message, X509SelectionFlag selectionFlag, IntPtr hwndParent)
    {
      // The selectionFlag argument is ignored here. The list box's default single-selection mode
      // still yields at most one certificate, as SingleSelection does in the library.
      X509Certificate2Collection selected = new X509Certificate2Collection();
      using (Form form = new Form())
      {
        ListBox list = new ListBox();
        list.Dock = DockStyle.Fill;
        list.DisplayMember = "Subject";
        foreach (X509Certificate2 certificate in certificates)
          list.Items.Add(certificate);
        Label label = new Label();
        label.Dock = DockStyle.Top;
        label.Text = message;
        Button ok = new Button();
        ok.Text = "OK";
        ok.DialogResult = DialogResult.OK;
        Button cancel = new Button();
        cancel.Text = "Cancel";
        cancel.DialogResult = DialogResult.Cancel;
        FlowLayoutPanel buttons = new FlowLayoutPanel();
        buttons.Dock = DockStyle.Bottom;
        buttons.FlowDirection = FlowDirection.RightToLeft;
        buttons.Height = 35;
        buttons.Controls.AddRange(new Control[] { cancel, ok });
        form.Controls.AddRange(new Control[] { list, label, buttons });
        form.Text = title;
        form.AcceptButton = ok;
        form.CancelButton = cancel;
        form.ClientSize = new Drawing.Size(420, 260);
        form.StartPosition = FormStartPosition.CenterScreen;
        form.Load += delegate { if (list.Items.Count > 0) list.SelectedIndex = 0; };
        if (form.ShowDialog(Control.FromHandle(hwndParent)) == DialogResult.OK)
        {
          foreach (X509Certificate2 certificate in list.SelectedItems)
            selected.Add(certificate);
        }
      }
      return selected;
    }
  }
}

/*
 * Drives WizardForm page by page by clicking named buttons and filling named text boxes, and
 * checks which WizardPage is visible after each step. The run is refused on a missing file, lists
 * the signature of an already signed add-in, goes back and forward, and finishes by signing again
 * with the test certificate. A second wizard then confirms that a new form starts on its first
 * page.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ZenvoRa.Tests
{
  public class WizardTests : AddInTest
  {
    [Fact]
    public void WizardRefusesAMissingFileThenSignsASignedOneAgain()
    {
      string addIn = MakeAddIn("a.addin");
      Assert.True(SignAddInHandler.SignPackage(addIn, null, IntPtr.Zero, Pfx, Password));

      using (WizardForm wizard = new WizardForm())
      {
        wizard.Show();
        Assert.IsType<FirstWizardPage>(Shown(wizard));
        Click(wizard, "m_nextButton");
        Find(wizard, "m_fileTextBox").Text = In("missing.addin");
        // A missing path returns the FileNotExist message and leaves the wizard on the second
        // page.
        Assert.Equal(new[] { Text("FileNotExist") }, Answer(true, () => Click(wizard, "m_nextButton")));
        Assert.IsType<SecondWizardPage>(Shown(wizard));

        Find(wizard, "m_fileTextBox").Text = addIn;
        Click(wizard, "m_nextButton");
        Assert.IsType<ThirdWizardPage>(Shown(wizard));
        // The signer list holds the single signer from the earlier SignPackage call, and the valid
        // box is checked.
        Assert.Equal(new object[] { "ZenvoRa Test" }, ((ComboBox)Find(wizard, "m_signedByComboBox")).Items.Cast<object>());
        Assert.True(((CheckBox)Find(wizard, "m_validCheckBox")).Checked);

        Click(wizard, "m_nextButton");
        // The result box defaults to the source path.
        Assert.Equal(addIn, Find(wizard, "m_resultTextBox").Text);
        Click(wizard, "m_backButton");
        Assert.IsType<ThirdWizardPage>(Shown(wizard));
        Click(wizard, "m_nextButton");
        Assert.IsType<LastWizardPage>(Shown(wizard));

        Find(wizard, "m_certificateFileTextBox").Text = Pfx;
        Find(wizard, "m_passwordTextBox").Text = Password;
        Find(wizard, "m_resultTextBox").Text = In("out.addin");
        // Finish signs into out.addin and disposes the form. The result then holds the old
        // signature and the new one, and both are valid.
        Assert.Equal(new[] { Text("SignSucceeded") }, Answer(true, () => Click(wizard, "m_finishButton")));
        Assert.True(wizard.IsDisposed);
      }
      Assert.Equal(2, Signatures(In("out.addin")).Count(signature => signature.IsValid));

      // A second wizard in the same process starts on its own first page.
      using (WizardForm wizard = new WizardForm())
      {
        wizard.Show();
        Assert.IsType<FirstWizardPage>(Shown(wizard));
        Click(wizard, "m_nextButton");
        Assert.IsType<SecondWizardPage>(Shown(wizard));
      }
    }

    /// <summary>
    /// Single throws unless exactly one page is visible, so each call also checks that only one
    /// page is shown.
    /// </summary>
    private static WizardPage Shown(WizardForm wizard)
    {
      return wizard.Controls.OfType<WizardPage>().Single(page => page.Visible);
    }

    private static Control Find(WizardForm wizard, string name)
    {
      // The true argument searches nested controls too, and Single fails if the name is missing or
      // appears more than once.
      return wizard.Controls.Find(name, true).Single();
    }

    private static void Click(WizardForm wizard, string name)
    {
      ((Button)Find(wizard, name)).PerformClick();
    }
  }
}

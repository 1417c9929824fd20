using System;
using System.Windows.Forms;

namespace ZenvoRa
{
  static class Program
  {
    /// <summary>
    /// With arguments, works as a command line; without, opens the wizard.
    /// </summary>
    [STAThread]
    static int Main(string[] args)
    {
      if (args.Length > 0)
        return SignAddInHandler.CommandLineSignAddIn(args);
      Application.Run(new WizardForm());
      return 0;
    }
  }
}

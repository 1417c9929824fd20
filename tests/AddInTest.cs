using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ESRI.ArcGIS.Desktop.Signing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenvoRa.Tests
{
  /// <summary>
  /// Each test gets a folder of its own and SignAddInHandler's static state as a new process has it.
  /// </summary>
  public abstract class AddInTest : IDisposable
  {
    protected const string Password = "secret";
    protected static readonly string Pfx = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test.pfx");
    protected readonly string Dir = Path.Combine(Path.GetTempPath(), "ZenvoRa.Tests." + Guid.NewGuid().ToString("N"));

    protected AddInTest()
    {
      Directory.CreateDirectory(Dir);
      typeof(SignAddInHandler).GetField("m_silent", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
      SignAddInHandler.SetSourceFileName(null);
      SignAddInHandler.SetX509Cert(null);
      SignAddInHandler.ResetPackageState();
    }

    public void Dispose()
    {
      Directory.Delete(Dir, true);
    }

    protected string In(string name)
    {
      return Path.Combine(Dir, name);
    }

    /// <summary>
    /// Writes an add-in's files under a folder and packs them: as a package by the program's own
    /// CreatePackage, or with a plain zip tool.
    /// </summary>
    protected string MakeAddIn(string name, bool asPackage = true, string installFolder = "Install")
    {
      string folder = In(name + ".files");
      Directory.CreateDirectory(Path.Combine(folder, installFolder));
      File.WriteAllText(Path.Combine(folder, installFolder, "addin.dll"), "code");
      File.WriteAllText(Path.Combine(folder, "config.xml"), "<config/>");
      if (asPackage)
        Assert.True(SignAddInHandler.CreatePackage(In(name), folder));
      else
        ZipFile.CreateFromDirectory(folder, In(name));
      return In(name);
    }

    protected static ReadOnlyCollection<DigitalSignature> Signatures(string path)
    {
      return SignAddInHandler.GetSignature(path);
    }

    protected static string Text(string id)
    {
      return SignAddInHandler.GetString(id);
    }

    /// <summary>
    /// Runs the command line and returns the texts of the windows it opened.
    /// </summary>
    protected static List<string> Run(params string[] args)
    {
      return Answer(true, () => SignAddInHandler.CommandLineSignAddIn(args));
    }

    /// <summary>
    /// Runs an action while answering each modal window it opens: a message box is closed and its
    /// text kept; any other dialog keeps its title and gets OK or Cancel.
    /// </summary>
    protected static List<string> Answer(bool ok, Action action)
    {
      List<string> texts = new List<string>();
      using (Timer timer = new Timer())
      {
        timer.Interval = 100;
        timer.Tick += delegate
        {
          foreach (Form form in Application.OpenForms.Cast<Form>().Where(form => form.Modal).ToList())
          {
            FieldInfo message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
            texts.Add(message != null ? (string)message.GetValue(form) : form.Text);
            if (message != null)
              form.Close();
            else
              (ok ? form.AcceptButton : form.CancelButton).PerformClick();
          }
        };
        timer.Start();
        action();
      }
      return texts;
    }

    /// <summary>
    /// Puts the test certificate with its key into the current user's store, as the README says.
    /// </summary>
    protected static void ImportTestCertificate()
    {
      Execute("certmgr", "-add -c -p " + Password + " My \"" + Pfx + "\"");
      string certs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ".mono", "certs");
      // The program's store is MY, which Mono keeps apart from certmgr's My.
      Directory.CreateDirectory(Path.Combine(certs, "MY"));
      foreach (string file in Directory.GetFiles(Path.Combine(certs, "My")))
      {
        if (!File.Exists(Path.Combine(certs, "MY", Path.GetFileName(file))))
          File.Copy(file, Path.Combine(certs, "MY", Path.GetFileName(file)));
      }
    }

    private static void Execute(string command, string arguments)
    {
      ProcessStartInfo start = new ProcessStartInfo(command, arguments);
      start.UseShellExecute = false;
      start.RedirectStandardOutput = true;
      using (Process process = Process.Start(start))
      {
        process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Equal(0, process.ExitCode);
      }
    }
  }
}

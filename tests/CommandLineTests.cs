/*
 * Tests the command-line signing path of SignAddInHandler through the shared AddInTest helpers.
 * Each test builds an add-in, runs the command with switches such as /c:, /p:, /r:, /rm and /s,
 * and compares the returned messages with the resource texts. It also checks the signatures read
 * back from the source and result files. Tests that run the handler twice clear its static source
 * file name, and sometimes its package state, before the second run.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace ZenvoRa.Tests
{
  public class CommandLineTests : AddInTest
  {
    [Fact]
    public void SignsCopyAtResultThenTheCopyInPlaceAgain()
    {
      string addIn = MakeAddIn("a.addin");
      byte[] before = File.ReadAllBytes(addIn);
      string result = In("out.addin");

      // Signing with /r: writes the signed package to the result path, and the next two asserts
      // confirm that the source keeps its bytes and has no signature.
      Assert.Equal(new[] { Text("SignSucceeded") }, Run(addIn, "/c:" + Pfx, "/p:" + Password, "/r:" + result));
      Assert.Equal(before, File.ReadAllBytes(addIn));
      Assert.Empty(Signatures(addIn));
      Assert.Equal("ZenvoRa Test", Signatures(result).Single().Signer);

      // The remembered source name is cleared before the result is signed in place without /r:,
      // which adds a second signature next to the first rather than replacing it.
      SignAddInHandler.SetSourceFileName(null);
      Assert.Equal(new[] { Text("SignSucceeded") }, Run(result, "/c:" + Pfx, "/p:" + Password));
      Assert.Equal(2, Signatures(result).Count);
      Assert.All(Signatures(result), signature => Assert.True(signature.IsValid));
    }

    [Fact]
    public void PlainZipIsRebuiltAsPackageSignedAndItsTempFolderRemoved()
    {
      string addIn = MakeAddIn("plain.addin", asPackage: false);
      string result = In("out.addin");
      // The temp folders are listed before the run, so the later Except finds any folder the
      // rebuild leaves behind.
      var tempFolders = Directory.GetDirectories(Path.GetTempPath());

      string[] texts = Run(addIn, "/c:" + Pfx, "/p:" + Password, "/r:" + result).ToArray();

      Assert.Equal(Text("SignSucceeded"), texts.Last());
      Assert.True(Signatures(result).Single().IsValid);
      Assert.Empty(Directory.GetDirectories(Path.GetTempPath()).Except(tempFolders));

      // Two names that differ only in case can't both be parts, so the rebuilt package is partial.
      string clash = MakeAddIn("clash.addin", asPackage: false);
      // Update mode adds both entries to the plain zip, and disposing the archive saves them
      // before the run.
      using (ZipArchive zip = ZipFile.Open(clash, ZipArchiveMode.Update))
      {
        zip.CreateEntry("readme.txt");
        zip.CreateEntry("README.txt");
      }
      SignAddInHandler.SetSourceFileName(null);
      // Both static values are reset because the previous run in this test set them.
      SignAddInHandler.ResetPackageState();
      texts = Run(clash, "/c:" + Pfx, "/p:" + Password, "/r:" + In("clash.out.addin")).ToArray();
      Assert.Equal(Text("ERROR_FailToSign"), texts.Last());
      Assert.False(File.Exists(In("clash.out.addin")));
    }

    [Fact]
    public void PickerSignsWithTheChosenCertificateAndCancelFails()
    {
      ImportTestCertificate();
      string addIn = MakeAddIn("a.addin");

      // Without /c: the certificate picker opens, so its title text comes back before the success
      // message.
      Assert.Equal(new[] { Text("CertDlgTitle"), Text("SignSucceeded") }, Run(addIn, "/r:" + In("picked.addin")));
      Assert.Equal("ZenvoRa Test", Signatures(In("picked.addin")).Single().Signer);

      // The false answer cancels the picker, so the result is an error and no result file is
      // written.
      var texts = Answer(false, () => SignAddInHandler.CommandLineSignAddIn(new[] { addIn, "/r:" + In("cancelled.addin") }));
      Assert.Equal(new[] { Text("CertDlgTitle"), Text("ERROR_FailToSign") }, texts);
      Assert.False(File.Exists(In("cancelled.addin")));
    }

    [Fact]
    public void RemoveStripsAllSignaturesOrSaysThereAreNone()
    {
      string addIn = MakeAddIn("a.addin");
      // Signing twice gives /rm more than one signature to strip.
      Run(addIn, "/c:" + Pfx, "/p:" + Password);
      Run(addIn, "/c:" + Pfx, "/p:" + Password);

      Assert.Equal(new[] { Text("RemoveSucceeded") }, Run(addIn, "/rm"));
      Assert.Empty(Signatures(addIn));
      Assert.Equal(new[] { Text("NoSig") }, Run(addIn, "/rm"));
    }

    [Fact]
    public void HelpAndMissingFileShowThoughSilentAndSilentHidesTheRest()
    {
      string addIn = MakeAddIn("a.addin");

      // Help and the missing-file message still come back under /s, while a successful sign under
      // /s returns nothing.
      Assert.StartsWith("Syntax: ZenvoRa.exe", Run("/?", "/s").Single());
      Assert.Equal(new[] { Text("FileNotExist") }, Run(In("missing.addin"), "/s"));
      Assert.Empty(Run(addIn, "/c:" + Pfx, "/p:" + Password, "/s"));
      Assert.Single(Signatures(addIn));
    }

    [Fact]
    public void WrongPasswordFailsAndLeavesNoResult()
    {
      string addIn = MakeAddIn("a.addin");

      var texts = Run(addIn, "/c:" + Pfx, "/p:wrong", "/r:" + In("out.addin"));

      Assert.Equal(Text("ERROR_FailToSign"), texts.Last());
      Assert.False(File.Exists(In("out.addin")));
      Assert.Empty(Signatures(addIn));
    }

    [Fact]
    public void ArgumentsAreMatchedInOrderAndTheResultDefaultsToTheSource()
    {
      // The switches are matched in order. "/rm" is not read as a result path, "/silent" counts as
      // silent, "second" rather than "first" becomes the source, and "/p:" yields an empty
      // password.
      var arguments = new Arguments(new[] { "/r:m", "/rm", "/silent", "first", "/c:c", "/p:", "second" });
      Assert.Equal("m", arguments.ResultPath());
      Assert.True(arguments.IsRemoveSig());
      Assert.True(arguments.IsSilent());
      Assert.Equal("second", arguments.SourcePath());
      Assert.Equal("c", arguments.CertificatePath());
      Assert.Equal("", arguments.Password());
      Assert.False(arguments.IsShowHelp());

      // An empty /r: value falls back to the source path, which here is "a".
      Assert.Equal("a", new Arguments(new[] { "a", "/r:" }).ResultPath());
    }

    [Fact]
    public void ResultWithAnotherExtensionGetsTheAddInsAppended()
    {
      string addIn = MakeAddIn("a.addin");

      // "b.zip" gets ".addin" appended and no b.zip is written, while "c.ADDIN" stays as it is, so
      // the extension check ignores case.
      Run(addIn, "/c:" + Pfx, "/p:" + Password, "/r:" + In("b.zip"));
      Run(addIn, "/c:" + Pfx, "/p:" + Password, "/r:" + In("c.ADDIN"));

      Assert.Single(Signatures(In("b.zip.addin")));
      Assert.False(File.Exists(In("b.zip")));
      Assert.Single(Signatures(In("c.ADDIN")));
    }

    [Fact]
    public void SignedFileThatIsNotAValidPackageLosesItsSignatures()
    {
      string addIn = MakeAddIn("a.addin", installFolder: "Files");
      // With installFolder "Files" the package still signs. Confirming the prompt raised by
      // IsPackageSigned then returns 0 and strips its signatures.
      Assert.True(SignAddInHandler.SignPackage(addIn, null, IntPtr.Zero, Pfx, Password));
      SignAddInHandler.SetSourceFileName(addIn);

      Answer(true, () => Assert.Equal(0, SignAddInHandler.IsPackageSigned()));

      Assert.Empty(Signatures(addIn));
    }
  }
}

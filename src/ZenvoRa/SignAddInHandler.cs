/*
 * Signs a file that is an Open Packaging Conventions package with an X.509 certificate, and can
 * strip all signatures from one. SignAddIn does the signing: if no part URI contains "install",
 * the source is unzipped into a temp folder, rebuilt as a package by CreatePackage and
 * WalkDirectoryTree, signed by SignPackage and copied to the target; otherwise a copy at the
 * target is signed in place. All state is static. The silent and console-mode flags decide what
 * OutputMsg and RemoveAllSignatures report. m_sourceFileName and the cached m_isSigned and
 * m_isValid flags drive IsPackageSigned and IsPackageValid until ResetPackageState clears them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Reflection;
using System.Resources;
using ESRI.ArcGIS.Desktop.Signing;

namespace ZenvoRa
{
  public partial class SignAddInHandler
  {
    #region Private members
    /// <summary>
    /// When true, OutputMsg shows nothing; only CommandLineSignAddIn sets it, from the /s switch.
    /// </summary>
    private static bool m_silent;
    /// <summary>
    /// Cached state: -1 means not yet worked out, 0 means no, 1 means yes; ResetPackageState puts
    /// both back to -1.
    /// </summary>
    private static int m_isSigned = -1;
    private static int m_isValid = -1;
    /// <summary>
    /// Set by CommandLineSignAddIn; RemoveAllSignatures reports its outcome only when this is true.
    /// </summary>
    static bool m_isConsoleMode;
    private static ResourceManager _resourceMgr;
    private static X509Certificate2 m_x509Certificate;
    /// <summary>
    /// The package that IsPackageSigned and IsPackageValid check; SignAddIn fills it only when it
    /// is still empty.
    /// </summary>
    private static string m_sourceFileName;
    #endregion
    #region Internal members
    /// <summary>
    /// Query string resource from resource file.
    /// </summary>
    /// <param name="resourceID"> The id in resource file need to query. Null or empty returns an empty string.</param>
    /// <returns> The string queried from resource file or an empty string if exception or invalid.</returns>
    internal static string GetString(string resourceID)
    {
      // The manager is created once, on first use, and reused by later calls.
      if (_resourceMgr == null)
        _resourceMgr = new ResourceManager("ZenvoRa.ZenvoRa", Assembly.GetExecutingAssembly());

      if (_resourceMgr == null)
        return string.Empty;
      if (string.IsNullOrEmpty(resourceID))
        return string.Empty;

      try
      {
        // A missing resource ID does not reach the catch: ResourceManager.GetString returns null,
        // and that null is passed on.
        return _resourceMgr.GetString(resourceID);
      }
      catch (Exception)
      {
        //Resource is not found;
      }
      return string.Empty;
    }

    /// <summary>
    /// Shows a message box titled with the AppName resource, even in console mode, unless silent
    /// mode is on.
    /// </summary>
    internal static void OutputMsg(string msg)
    {
      if (!m_silent)
        System.Windows.Forms.MessageBox.Show(msg, GetString("AppName"));
    }

    /// <summary>
    /// A package counts as valid when any part URI, lowercased, contains "install". hasSignature is
    /// set only if the package opens, and errors from Package.Open reach the caller.
    /// </summary>
    internal static bool ValidatePackage(string packagePath, ref bool hasSignature)
    {
      bool valid = false;
      Package package = null;
      try
      {
        package = Package.Open(packagePath, FileMode.Open, FileAccess.Read);
        foreach (PackagePart part in package.GetParts())
        {
          if (part.Uri.ToString().ToLower().Contains("install"))
          {
            valid = true;
            break;
          }
        }
        // Runs after the loop, so hasSignature is set whether or not a matching part was found.
        hasSignature = new PackageDigitalSignatureManager(package).Signatures.Count > 0;
      }
      finally
      {
        if (package != null)
          package.Close();
      }
      return valid;
    }

    /// <summary>
    /// Creates packagePath (replacing any file there) from every file under sourcePath, and creates
    /// its folder first when needed. Errors are shown and give false.
    /// </summary>
    internal static bool CreatePackage(string packagePath, string sourcePath)
    {
      Package package = null;
      DirectoryInfo dirInfo = new DirectoryInfo(sourcePath);
      bool ret = false;
      try
      {
        string folderName = new FileInfo(packagePath).DirectoryName;
        if (folderName != null && !Directory.Exists(folderName))
        {
          Directory.CreateDirectory(folderName);
        }
        package = Package.Open(packagePath, FileMode.Create);
        // Each part name is the file's full path minus this root length and one more character for
        // the separator.
        int rootNameLen = dirInfo.FullName.Length;
        WalkDirectoryTree(package, dirInfo, rootNameLen);
        ret = true;
      }
      catch (Exception err)
      {
        OutputMsg(err.Message);
      }
      finally
      {
        if (package != null)
          package.Close();
      }

      return ret;
    }

    /// <summary>
    /// Depth-first: the files of a folder are added before its subfolders. If GetFiles throws, the
    /// message goes to the console and the subfolders of that folder are skipped too.
    /// </summary>
    internal static void WalkDirectoryTree(Package package, System.IO.DirectoryInfo dir, int rootDirLen)
    {
      string fileType;
      System.IO.FileInfo[] files = null;
      try
      {
        files = dir.GetFiles("*.*");
      }
      catch (System.IO.DirectoryNotFoundException e)
      {
        Console.WriteLine(e.Message);
      }
      if (files != null)
      {
        for (int i = 0; i < files.Length; ++i)
        {
          FileInfo fi = files[i];
          // Remove the path to the root folder from file name
          string partName = fi.FullName.Substring(rootDirLen + 1);
          Uri uri = PackUriHelper.CreatePartUri(new Uri(partName, UriKind.Relative));
          fileType = Path.GetExtension(partName);
          if (!string.IsNullOrEmpty(fileType))
            fileType = fileType.Replace(".", "");
          else
            fileType = "Unknown";

          // The content type repeats the extension without its dot: ".xml" gives "xml/xml", and a
          // file with no extension gives "Unknown/Unknown".
          string contentType = fileType + @"/" + fileType;

          PackagePart part = package.CreatePart(uri, contentType, CompressionOption.Maximum);
          // Copy the data to the Document Part
          using (FileStream fileStream = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read))
          {
            CopyStream(fileStream, part.GetStream());
          }
        }
        // Subdirectories
        System.IO.DirectoryInfo[] subDirs = dir.GetDirectories();
        for (int i = 0; i < subDirs.Length; ++i)
        {
          WalkDirectoryTree(package, subDirs[i], rootDirLen);
        }
      }
    }

    /// <summary>
    /// Copies in 4096-byte chunks until Read returns 0; neither stream is closed here.
    /// </summary>
    internal static void CopyStream(Stream source, Stream target)
    {
      int bufSize = 0x1000; //4096;
      byte[] buf = new byte[bufSize];
      int bytesRead = source.Read(buf, 0, bufSize);

      while (bytesRead > 0)
      {
        target.Write(buf, 0, bytesRead);
        bytesRead = source.Read(buf, 0, bufSize);
      }
    }

    /// <summary>
    /// Signs every non-relationship part and every package-level relationship with one signature,
    /// and embeds the certificate in its own part. It gives false when the package won't open, no
    /// certificate is chosen, there are no parts to sign, or signing throws.
    /// </summary>
    internal static bool SignPackage(string fileName, X509Certificate2 x509Certificate, IntPtr handle, string certificatePath, string password)
    {
      Package package = null;
      try
      {
        package = Package.Open(fileName);
      }
      catch (Exception err)
      {
        OutputMsg(err.Message);
        return false;
      }
      bool success = false;
      PackageDigitalSignatureManager digSigManager = new PackageDigitalSignatureManager(package);
      digSigManager.CertificateOption = CertificateEmbeddingOption.InCertificatePart;
      List<Uri> parts = new List<Uri>();

      // walk through all of the parts, adding any part other than the relationship part.
      foreach (PackagePart part in package.GetParts())
      {
        // Relationship parts are left out of the part list; relationships are covered through the
        // selectors built below.
        if (PackUriHelper.IsRelationshipPartUri(part.Uri))
          continue;

        parts.Add(part.Uri);
      }

      List<PackageRelationshipSelector> relSelectors =
          new List<PackageRelationshipSelector>();

      foreach (PackageRelationship rel in package.GetRelationships())
      {
        // Selects each package-level relationship by its Id.
        relSelectors.Add(new PackageRelationshipSelector(rel.SourceUri,
            PackageRelationshipSelectorType.Id, rel.Id));
      }

      try
      {
        //if a certificate file is provided, try to load negotiated certificate
        if (!string.IsNullOrEmpty(certificatePath))
        {
          // A certificate file wins over the certificate passed in. A file loaded here is used for
          // this call only and is not stored in m_x509Certificate.
          if (!string.IsNullOrEmpty(password))
            x509Certificate = new X509Certificate2(certificatePath, password);
          else
            x509Certificate = new X509Certificate2(certificatePath);
        }
        //otherwise get selected certificate from certificate list..
        else if (null == x509Certificate)
          x509Certificate = GetCertificate(handle);

        //sign the package if the certificate is not null
        if (x509Certificate != null)
        {
          if (parts.Count != 0)
          {
            // Sign returns the new signature object, so a non-null result means success.
            success = digSigManager.Sign(parts, x509Certificate, relSelectors) != null;
          }
          else
            OutputMsg(GetString("ERROR_NoPartsToSign"));
        }
      }
      catch (Exception err)
      {
        OutputMsg(err.Message);
      }
      finally
      {
        package.Close();
      }

      return success;
    }

    /// <summary>
    /// Shows a single-selection dialog over the current user's personal certificate store, owned by
    /// the given window handle. Gives null when nothing is picked.
    /// </summary>
    internal static X509Certificate2 GetCertificate(IntPtr handle)
    {
      X509Store store = new X509Store(StoreLocation.CurrentUser);
      store.Open(OpenFlags.ReadOnly);
      X509Certificate2Collection certificates = X509Certificate2UI.SelectFromCollection(store.Certificates,
        GetString("CertDlgTitle"), GetString("CertDlgMsg"), X509SelectionFlag.SingleSelection, handle);

      return certificates.Count > 0 ? certificates[0] : null;
    }

    /// <summary>
    /// Creates a new empty folder of its own under the system temp folder. DeleteFile removes it
    /// with all it holds.
    /// </summary>
    internal static string CreateTempFolder()
    {
      string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      Directory.CreateDirectory(path);
      return path;
    }

    internal static void ExtractFile(string file, string folder)
    {
      // The folder must not already hold files with the same names, since ExtractToDirectory
      // throws on them.
      System.IO.Compression.ZipFile.ExtractToDirectory(file, folder);
    }

    /// <summary>
    /// Removes a file, or a folder with all it holds.
    /// </summary>
    internal static void DeleteFile(string path)
    {
      if (Directory.Exists(path))
        Directory.Delete(path, true);
      else
        File.Delete(path);
    }

    /// <summary>
    /// Creates the target's folder if needed and overwrites any existing target file.
    /// </summary>
    internal static void CopyFiles(string sourcePath, string targetPath)
    {
      string folderName = new FileInfo(targetPath).DirectoryName;
      if (folderName != null && !Directory.Exists(folderName))
      {
        Directory.CreateDirectory(folderName);
      }
      File.Copy(sourcePath, targetPath, true);
    }

    internal static bool SignAddIn(string sourcePath,
                                 string targetPath,
                                 X509Certificate2 x509Certificate,
                                 IntPtr handle,
                                 string certificatePath,
                                 string password)
    {
      bool success = false;
      string tempPath = null, tempExtractPath = null, tempPackagePath = null;
      if (!File.Exists(sourcePath))
      {
        OutputMsg(GetString("FileNotExist"));
        return false;
      }
      // The source name is set only when empty, so IsPackageValid can check a file other than
      // sourcePath unless SetSourceFileName or ResetPackageState is called between files.
      if (string.IsNullOrEmpty(m_sourceFileName))
      {
        m_sourceFileName = sourcePath;
      }

      string fileExt = Path.GetExtension(sourcePath);
      // The extension check ignores case. If the extensions differ, the source extension is
      // appended: target "C:\out\signed" with source "a.zip" becomes "C:\out\signed.zip".
      if (0 != string.Compare(Path.GetExtension(targetPath), fileExt, true))
      {
        targetPath = targetPath + fileExt;
      }
      try
      {
        // A source without an install part is handled as a plain zip archive and is rebuilt into a
        // package before signing.
        if (!IsPackageValid())
        {
          tempPath = CreateTempFolder();
          tempExtractPath = Path.Combine(tempPath, "Extracted");
          ExtractFile(sourcePath, tempExtractPath);
          tempPackagePath = Path.Combine(tempPath, Path.GetFileName(targetPath));
          // The && skips signing when building the package fails.
          success = CreatePackage(tempPackagePath, tempExtractPath)
            && SignPackage(tempPackagePath, x509Certificate, handle, certificatePath, password);
          if (success)
            CopyFiles(tempPackagePath, targetPath);
        }
        else
        {
          // The paths are compared as strings, ignoring case, so two spellings of the same file
          // count as different and lead to a copy onto itself.
          bool targetCopied = 0 != string.Compare(sourcePath, targetPath, true);
          bool targetExists = File.Exists(targetPath);
          if (targetCopied)
            CopyFiles(sourcePath, targetPath);
          success = SignPackage(targetPath, x509Certificate, handle, certificatePath, password);
          // On failure, the target is deleted only if this call created it; a file that was
          // already there is left in place.
          if (!success && targetCopied && !targetExists)
          {
            DeleteFile(targetPath);
          }
        }
      }
      catch (Exception excep)
      {
        OutputMsg(excep.Message);
        success = false;
      }
      finally
      {
        // The temp folder goes on the exception path too.
        if (tempPath != null)
          DeleteFile(tempPath);
      }
      if (success)
      {
        OutputMsg(GetString("SignSucceeded"));
      }
      else
      {
        OutputMsg(GetString("ERROR_FailToSign"));
      }
      return success;
    }

    /// <summary>
    /// Returns the signatures that DigitalSignatureMgr reads from the package at this path.
    /// </summary>
    internal static System.Collections.ObjectModel.ReadOnlyCollection<DigitalSignature> GetSignature(string packagePath)
    {
      DigitalSignatureMgr mgr = new DigitalSignatureMgr(packagePath);
      return mgr.Signatures;
    }
    internal static void RemoveAllSignatures(string packagePath)
    {
      // Exceptions leave the code at -1, which is reported as a failure to remove.
      int removeSigRet = -1; // -1: Unkown Error, 0 - No Signature in the package, 1 - Removed all signatures from the package.
      PackageDigitalSignatureManager manager = null;
      Package package = null;
      try
      {
        package = Package.Open(packagePath, FileMode.Open, FileAccess.ReadWrite);
        manager = new PackageDigitalSignatureManager(package);
        if (manager.Signatures.Count > 0)
        {
          manager.RemoveAllSignatures();
          removeSigRet = 1;
        }
        else
          removeSigRet = 0;
      }
      catch (Exception excep)
      {
        OutputMsg(excep.Message);
      }
      finally
      {
        if (package != null)
          package.Close();
      }
      // Outside console mode the outcome is not reported, but exception messages above are still
      // shown.
      if (m_isConsoleMode)
      {
        if (1 == removeSigRet)
          OutputMsg(GetString("RemoveSucceeded"));
        else if (0 == removeSigRet)
          OutputMsg(GetString("NoSig"));
        else
          OutputMsg(GetString("ERROR_FailToRemove"));
      }
    }

    /// <summary>
    /// Help takes priority over /rm, and /rm runs before the source is checked for existence.
    /// Silent mode is switched on only after these checks, so their messages still show. It returns
    /// 0 in every case.
    /// </summary>
    internal static int CommandLineSignAddIn(string[] args)
    {
      m_isConsoleMode = true;
      Arguments arguments = new Arguments(args);
      bool showHelp = arguments.IsShowHelp();
      bool removeSig = arguments.IsRemoveSig();
      if (showHelp)
      {
        OutputMsg("Syntax: ZenvoRa.exe <add-in file name> [Options]     \n" +
                  "\n" +
                  "Options:\n" +
                  " /r:<output file name> --  Output add-in file name\n" +
                  " /c:<certificate file name> -- Digital certificate file path.\n" +
                  "  /p:<password> --  Digital Certificate's password.\n" +
                  "  /rm -- Remove all digital signatures.");
        return 0;
      }
      if (removeSig)
      {
        RemoveAllSignatures(arguments.SourcePath());
        return 0;
      }
      if (!File.Exists(arguments.SourcePath()))
      {
        OutputMsg(GetString("FileNotExist"));
        return 0;
      }

      if (arguments.IsSilent())
        m_silent = true;

      // A null certificate and a zero handle mean that, without /c:, the certificate dialog opens
      // with no owner window.
      SignAddIn(arguments.SourcePath(), arguments.ResultPath(), null,
        IntPtr.Zero, arguments.CertificatePath(), arguments.Password());

      return 0;
    }

    /// <summary>
    /// Gives -1 if validation throws, and otherwise 0 or 1. A package that has signatures but no
    /// install part has them removed and counts as unsigned.
    /// </summary>
    internal static int IsPackageSigned()
    {
      if (-1 == m_isSigned || -1 == m_isValid)
      {
        bool hasSignatures = false;
        try
        {
          m_isValid = ValidatePackage(m_sourceFileName, ref hasSignatures) ? 1 : 0;
          if (!hasSignatures)
            m_isSigned = 0;
          else
          {
            if (1 == m_isValid)
              m_isSigned = 1;
            else
            {
              RemoveAllSignatures(m_sourceFileName);
              m_isSigned = 0;
            }
          }
        }
        catch (Exception excep)
        {
          OutputMsg(excep.Message);
        }
      }
      return m_isSigned;
    }

    /// <summary>
    /// Sets only m_isValid, so while m_isSigned stays -1 every call validates again. Any exception
    /// gives false.
    /// </summary>
    internal static bool IsPackageValid()
    {
      if (-1 == m_isSigned || -1 == m_isValid)
      {
        bool hasSignatures = false;
        try
        {
          m_isValid = ValidatePackage(m_sourceFileName, ref hasSignatures) ? 1 : 0;
        }
        catch (Exception excep)
        {
          OutputMsg(excep.Message);
        }
      }
      return m_isValid == 1;
    }

    internal static void ResetPackageState()
    {
      m_isSigned = -1;
      m_isValid = -1;
    }

    internal static X509Certificate2 GetX509Cert()
    {
      return m_x509Certificate;
    }

    internal static string GetSourceFileName()
    {
      return m_sourceFileName;
    }

    internal static void SetX509Cert(X509Certificate2 cer)
    {
      m_x509Certificate = cer;
    }

    internal static void SetSourceFileName(string fileName)
    {
      m_sourceFileName = fileName;
    }
    #endregion
  } // class SignAddInHandler

} // namespace ZenvoRa

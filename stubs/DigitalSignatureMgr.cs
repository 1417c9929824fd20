// Stand-in for the maker's signing library that ZenvoRa imports: it reads the signatures of an
// add-in file through PackageDigitalSignatureManager and tells what the signatures page shows.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace ESRI.ArcGIS.Desktop.Signing
{
  public class DigitalSignatureMgr
  {
    public DigitalSignatureMgr(string packagePath)
    {
      using (Package package = Package.Open(packagePath, FileMode.Open, FileAccess.Read))
      {
        Signatures = new PackageDigitalSignatureManager(package).Signatures
          .Select(signature => new DigitalSignature(signature)).ToList().AsReadOnly();
      }
    }

    public ReadOnlyCollection<DigitalSignature> Signatures { get; private set; }
  }

  public class DigitalSignature
  {
    private readonly X509Certificate2 m_certificate;

    internal DigitalSignature(PackageDigitalSignature signature)
    {
      m_certificate = signature.Signer;
      SigningTime = signature.SigningTime.ToLocalTime();
      IsValid = signature.Verify() == VerifyResult.Success;
      using (X509Chain chain = new X509Chain())
        IsTrusted = chain.Build(m_certificate);
    }

    /// <summary>
    /// The signer's name as its certificate gives it.
    /// </summary>
    public string Signer
    {
      get { return m_certificate.GetNameInfo(X509NameType.SimpleName, false); }
    }

    public DateTime SigningTime { get; private set; }

    /// <summary>
    /// Whether the signer's certificate chain is trusted.
    /// </summary>
    public bool IsTrusted { get; private set; }

    /// <summary>
    /// Whether the signature verifies against the file as it is.
    /// </summary>
    public bool IsValid { get; private set; }

    public void ShowCertificate(IntPtr owner)
    {
      X509Certificate2UI.DisplayCertificate(m_certificate, owner);
    }
  }
}

// Stand-in for PackageDigitalSignatureManager, PackageDigitalSignature and CertificateEmbeddingOption
// of System.IO.Packaging: Mono's throw NotImplementedException and the NuGet package has none. Only
// the members that ZenvoRa and the signing library stand-in call are here. A signature is a part
// that lists the parts and relationships it covers and holds an RSA signature over them with their
// SHA-256 digests; the signer's certificate is a part of its own.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace System.IO.Packaging
{
  /// <summary>
  /// This stub has only InCertificatePart. The library's enum also has InSignaturePart and
  /// NotEmbedded.
  /// </summary>
  public enum CertificateEmbeddingOption
  {
    InCertificatePart,
  }

  /// <summary>
  /// The library's VerifyResult also has CertificateRequired, InvalidCertificate, ReferenceNotFound
  /// and NotSigned. This stub returns only these two, so a missing signed part gives
  /// InvalidSignature.
  /// </summary>
  public enum VerifyResult
  {
    Success,
    InvalidSignature,
  }

  public class PackageDigitalSignatureManager
  {
    internal const string SignatureType = "application/vnd.openxmlformats-package.digital-signature-xmlsignature+xml";
    internal const string CertificateType = "application/vnd.openxmlformats-package.digital-signature-certificate";
    private const string Folder = "/package/services/digital-signature/";
    private readonly Package m_package;

    public PackageDigitalSignatureManager(Package package)
    {
      m_package = package;
    }

    /// <summary>
    /// This stub stores the option but never reads it: Sign always writes the certificate to a part
    /// of its own. The library honours InSignaturePart and NotEmbedded.
    /// </summary>
    public CertificateEmbeddingOption CertificateOption { get; set; }

    public ReadOnlyCollection<PackageDigitalSignature> Signatures
    {
      get
      {
        return m_package.GetParts().Where(part => part.ContentType == SignatureType)
          .Select(part => new PackageDigitalSignature(m_package, part))
          .OrderBy(signature => signature.SigningTime).ToList().AsReadOnly();
      }
    }

    /// <summary>
    /// The library writes an XML signature and a signature origin part. This stub writes a plain
    /// text signature part and no origin part.
    /// </summary>
    public PackageDigitalSignature Sign(IEnumerable<Uri> parts, X509Certificate certificate,
      IEnumerable<PackageRelationshipSelector> relationshipSelectors)
    {
      X509Certificate2 signer = certificate as X509Certificate2 ?? new X509Certificate2(certificate);
      Uri certificateUri = PackUriHelper.CreatePartUri(new Uri(Folder + "certificate/" + signer.Thumbprint + ".cer", UriKind.Relative));
      List<string> lines = new List<string>();
      lines.Add("certificate " + certificateUri);
      lines.Add("time " + DateTime.UtcNow.ToString("o"));
      foreach (Uri part in parts)
        lines.Add("part " + part);
      foreach (PackageRelationshipSelector selector in relationshipSelectors)
        lines.Add("relationship " + selector.SourceUri + " " + selector.SelectorType + " " + selector.SelectionCriteria);

      byte[] value;
      using (RSA rsa = signer.GetRSAPrivateKey())
        value = rsa.SignData(PackageDigitalSignature.SignedBytes(m_package, lines), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
      lines.Add("signature " + Convert.ToBase64String(value));

      if (!m_package.PartExists(certificateUri))
        WritePart(m_package.CreatePart(certificateUri, CertificateType), signer.RawData);
      Uri signatureUri = PackUriHelper.CreatePartUri(new Uri(Folder + "xml-signature/" + Guid.NewGuid().ToString("N") + ".psdsxs", UriKind.Relative));
      PackagePart signaturePart = m_package.CreatePart(signatureUri, SignatureType);
      WritePart(signaturePart, Encoding.UTF8.GetBytes(string.Join("\n", lines)));
      return new PackageDigitalSignature(m_package, signaturePart);
    }

    public void RemoveAllSignatures()
    {
      foreach (PackagePart part in m_package.GetParts().ToList())
      {
        if (part.ContentType == SignatureType || part.ContentType == CertificateType)
          m_package.DeletePart(part.Uri);
      }
    }

    private static void WritePart(PackagePart part, byte[] data)
    {
      using (Stream stream = part.GetStream(FileMode.Create, FileAccess.Write))
        stream.Write(data, 0, data.Length);
    }
  }

  public class PackageDigitalSignature
  {
    private readonly Package m_package;
    private readonly List<string> m_lines;
    private readonly byte[] m_value;

    internal PackageDigitalSignature(Package package, PackagePart part)
    {
      m_package = package;
      using (StreamReader reader = new StreamReader(part.GetStream(FileMode.Open, FileAccess.Read), Encoding.UTF8))
        m_lines = reader.ReadToEnd().Split('\n').ToList();
      m_value = Convert.FromBase64String(Value("signature"));
      m_lines.RemoveAll(line => line.StartsWith("signature "));
      SigningTime = DateTime.Parse(Value("time"), null, Globalization.DateTimeStyles.RoundtripKind);
      Uri certificateUri = new Uri(Value("certificate"), UriKind.Relative);
      using (Stream stream = package.GetPart(certificateUri).GetStream(FileMode.Open, FileAccess.Read))
        Signer = new X509Certificate2(ReadAll(stream));
    }

    public X509Certificate2 Signer { get; private set; }

    public DateTime SigningTime { get; private set; }

    /// <summary>
    /// Recomputes the digests of the signed parts and relationships as they are now and checks the
    /// signature over them with the signer's public key.
    /// </summary>
    public VerifyResult Verify()
    {
      byte[] signed = SignedBytes(m_package, m_lines);
      using (RSA rsa = Signer.GetRSAPublicKey())
      {
        bool valid = signed != null && rsa.VerifyData(signed, m_value, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        return valid ? VerifyResult.Success : VerifyResult.InvalidSignature;
      }
    }

    /// <summary>
    /// The signature's lines, each part line followed by the SHA-256 digest of the part and each
    /// relationship line by the relationships it selects; null when a signed part is missing.
    /// </summary>
    internal static byte[] SignedBytes(Package package, IEnumerable<string> lines)
    {
      StringBuilder text = new StringBuilder();
      foreach (string line in lines)
      {
        text.Append(line).Append('\n');
        string[] words = line.Split(' ');
        if (words[0] == "part")
        {
          Uri uri = new Uri(words[1], UriKind.Relative);
          if (!package.PartExists(uri))
            return null;
          using (Stream stream = package.GetPart(uri).GetStream(FileMode.Open, FileAccess.Read))
          using (SHA256 sha = SHA256.Create())
            text.Append(Convert.ToBase64String(sha.ComputeHash(stream))).Append('\n');
        }
        else if (words[0] == "relationship")
        {
          PackageRelationshipSelector selector = new PackageRelationshipSelector(new Uri(words[1], UriKind.Relative),
            (PackageRelationshipSelectorType)Enum.Parse(typeof(PackageRelationshipSelectorType), words[2]), words[3]);
          foreach (PackageRelationship rel in selector.Select(package))
            text.Append(rel.Id + " " + rel.RelationshipType + " " + rel.TargetUri + " " + rel.TargetMode + "\n");
        }
      }
      return Encoding.UTF8.GetBytes(text.ToString());
    }

    private string Value(string name)
    {
      return m_lines.First(line => line.StartsWith(name + " ")).Substring(name.Length + 1);
    }

    private static byte[] ReadAll(Stream stream)
    {
      using (MemoryStream memory = new MemoryStream())
      {
        stream.CopyTo(memory);
        return memory.ToArray();
      }
    }
  }
}

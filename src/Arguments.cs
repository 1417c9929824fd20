using System;

/// <summary>
/// Arguments class to parse commandline arguments.
/// </summary>
class Arguments
{
  /// <summary>
  /// Initializes a new instance of the Arguments class.
  /// </summary>
  /// <param name="args">An array of commandline arguments.</param>
  public Arguments(string[] args)
  {
    string arg;
    // Any argument that matches no option becomes the source path, and the last one wins. With no
    // /r: or an empty one, the result path is the source, so it is signed in place.
    for (int i = 0; i < args.Length; i++)
    {
      arg = args[i];
      // Prefixes are case-sensitive and tested in this order, so "/rm" is not taken by "/r:". Any
      // argument starting with "/s" counts as silent. An empty "/p:" gives an empty password,
      // which SignPackage treats as none.
      if (arg.StartsWith("/r:"))
        m_resultPath = arg.Substring(3);
      else if (arg.StartsWith("/c:"))
        m_certificatePath = arg.Substring(3);
      else if (arg.StartsWith("/p:"))
        m_password = arg.Substring(3);
      else if (arg.StartsWith("/s")) //Silent
        m_silent = true;
      else if (arg.StartsWith("/?")) //Display Help
        m_showHelp = true;
      else if (arg.StartsWith("/rm")) //Remove Signatures
        m_removeSig = true;
      else
        m_sourcePath = arg;
    }

    //if empty, sign the add-in file itself.
    if (string.IsNullOrEmpty(m_resultPath))
      m_resultPath = m_sourcePath;
  }

  /// <summary>
  /// Determines whether console application run in silent mode.
  /// </summary>
  /// <returns>Whether console application run in silent mode.</returns>
  private bool m_silent;
  public bool IsSilent() { return m_silent; }

  /// <summary>
  /// Determines whether show help for console application.
  /// </summary>
  /// <returns>Whether show help for console application.</returns>
  private bool m_showHelp;
  public bool IsShowHelp() { return m_showHelp; }

  /// <summary>
  /// Determines whether to remove all signature.
  /// </summary>
  /// <returns>Whether to remove all signatures.</returns>
  private bool m_removeSig;
  public bool IsRemoveSig() { return m_removeSig; }

  /// <summary>
  /// Property for get source path
  /// </summary>
  /// <returns>Source file path.</returns>
  private string m_sourcePath;
  public string SourcePath() { return m_sourcePath; }

  /// <summary>
  /// Property for get the path that signed package will be saved to.
  /// </summary>
  /// <returns>Output file path.</returns>
  private string m_resultPath;
  public string ResultPath() { return m_resultPath; }

  /// <summary>
  /// Property for get the path of the certificate file.
  /// </summary>
  /// <returns>Certificate file path</returns>
  private string m_certificatePath;
  public string CertificatePath() { return m_certificatePath; }

  /// <summary>
  /// Property for get the certificate's password.
  /// </summary>
  /// <returns>Certificate's Password</returns>
  private string m_password;
  public string Password() { return m_password; }
}

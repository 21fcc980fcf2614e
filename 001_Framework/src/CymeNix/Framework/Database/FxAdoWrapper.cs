/*
 * Drives COM components, each created from a fixed CLSID, to show connection-string dialogs,
 * compact a database and create a catalog. Each component comes from Activator.CreateInstance on
 * the Type returned by Marshal.GetTypeFromCLSID. Its members are then called by name through
 * InvokeMember, with no compile-time interface. CompactDatabase and CreateCatalog first pass their
 * connection strings through AdoConnectionStringToJetConnectionString, which drops any Persist
 * Security Info entry.
 */
using System;

namespace CymeNix.Framework.Database
{
  using Marshal = System.Data.OleDb.JetComObjects;

  public class FxAdoWrapper
  {
    /// <summary>
    /// Brings up the Data Link Properties dialog box.
    /// </summary>
    public static string PromptEdit(string connectionString)
    {
      // This first component holds the connection string. The PromptEdit call below receives it as
      // the object to edit, so its ConnectionString has to be set before the prompt.
      Guid clsidCoreLinks = new Guid("00000514-0000-0010-8000-00AA006D2EA4");
      Type coreLinksType = Marshal.GetTypeFromCLSID(clsidCoreLinks);
      object coreLinksInstance = Activator.CreateInstance(coreLinksType);
      coreLinksType.InvokeMember("ConnectionString",
        System.Reflection.BindingFlags.SetProperty, null, coreLinksInstance,
        new object[] { connectionString });

      Guid clsidDataLinks = new Guid("2206CDB2-19C1-11D1-89E0-00C04FD7A829");
      Type dataLinksType = Marshal.GetTypeFromCLSID(clsidDataLinks);
      object dataLinksInstance = Activator.CreateInstance(dataLinksType);

      // The boxed result of the prompt is unboxed as bool. The edited string is read back only
      // when it is true; otherwise the caller gets its own input unchanged.
      bool ret = (bool)dataLinksType.InvokeMember("PromptEdit",
        System.Reflection.BindingFlags.InvokeMethod, null, dataLinksInstance,
        new object[] { coreLinksInstance });

      if (ret)
      {
        connectionString = (string)coreLinksType.InvokeMember("ConnectionString",
          System.Reflection.BindingFlags.GetProperty, null, coreLinksInstance, null);
      }

      Marshal.ReleaseComObject(dataLinksInstance);
      dataLinksInstance = null;

      return connectionString;
    }

    /// <summary>
    /// Brings up the Data Link Properties dialog box.
    /// </summary>
    public static string PromptNew()
    {
      Guid clsidDataLinks = new Guid("2206CDB2-19C1-11D1-89E0-00C04FD7A829");
      Type dataLinksType = Marshal.GetTypeFromCLSID(clsidDataLinks);
      object dataLinksInstance = Activator.CreateInstance(dataLinksType);
      // Nothing is seeded here, unlike PromptEdit. string.Empty is what the caller receives when
      // the prompt returns null.
      string connectionString = string.Empty;

      object dataSourceLocator = dataLinksType.InvokeMember("PromptNew",
        System.Reflection.BindingFlags.InvokeMethod, null, dataLinksInstance, null);
      if (dataSourceLocator != null)
      {
        Type sourceLocatorType = dataSourceLocator.GetType();

        // ConnectionString is read by name on whatever object PromptNew returned, using its
        // runtime type with public instance binding.
        connectionString = (string)sourceLocatorType.InvokeMember(
          "ConnectionString", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public |
          System.Reflection.BindingFlags.GetProperty, null, dataSourceLocator, null);
      }

      Marshal.ReleaseComObject(dataLinksInstance);
      dataLinksInstance = null;

      return connectionString;
    }

    public static void CompactDatabase(string sourceConnection, string targetConnection)
    {
      Guid clsidJRO = new Guid("DE88C160-FF2C-11D1-BB6F-00C04FAE22DA");
      Type jroType = Marshal.GetTypeFromCLSID(clsidJRO);
      object jroInstance = Activator.CreateInstance(jroType);

      // Both strings are converted before the call, so a Persist Security Info entry in either one
      // never reaches CompactDatabase.
      sourceConnection = AdoConnectionStringToJetConnectionString(sourceConnection);
      targetConnection = AdoConnectionStringToJetConnectionString(targetConnection);

      // CompactDatabase( source connection, dest connection )
      jroType.InvokeMember("CompactDatabase",
        System.Reflection.BindingFlags.InvokeMethod, null, jroInstance,
        new object[] { sourceConnection, targetConnection });

      Marshal.ReleaseComObject(jroInstance);
      jroInstance = null;
    }

    public static void CreateCatalog(string conectionString)
    {
      // The converted connection string is the only argument passed to the component's Create
      // method.
      Guid clsidADOX = new Guid("00000602-0000-0010-8000-00AA006D2EA4");
      Type adoxType = Marshal.GetTypeFromCLSID(clsidADOX);
      object adoxInstance = Activator.CreateInstance(adoxType);

      // CreateCatalog( connection )
      adoxType.InvokeMember("Create", System.Reflection.BindingFlags.InvokeMethod,
        null, adoxInstance, new object[] { AdoConnectionStringToJetConnectionString(conectionString) });

      Marshal.ReleaseComObject(adoxInstance);
      adoxInstance = null;
    }
    
    /// <summary>
    /// Rebuilds the string from its ';'-separated tokens only when it mentions Persist Security
    /// Info. For example, "Provider=P;Persist Security Info=False;Data Source=d" becomes
    /// "Provider=P;Data Source=d;", and a string without the key is returned as it was.
    /// </summary>
    private static string AdoConnectionStringToJetConnectionString(string connectionString)
    {
      string jetConnectionString = connectionString;

      // Remove "Persist Security Info" for connection string 
      string persitSecurityInfo = "Persist Security Info";
      // Contains is case-sensitive, so a differently cased key leaves the string untouched. A null
      // input throws here.
      if (connectionString.Contains(persitSecurityInfo))
      {
        jetConnectionString = string.Empty;
        string[] tokens;
        tokens = connectionString.Split(';');
        foreach (string token in tokens)
        {
          // A token containing the key is dropped whole, value included. Every kept token, the
          // last one too, gets a ';' appended, so an input ending in ';' yields an empty final
          // token and a result ending in ';;'.
          if (!token.Contains(persitSecurityInfo))
            jetConnectionString = jetConnectionString + token + ";";
        }
      }

      return jetConnectionString;
    }
  }
}

/*
 * Sets two NLog configuration variables once, then hands out the logger named "FullNamedFile" that
 * file targets can use with them.
 */
namespace Valnevia.OPC.Plugin.Om.ObroTia
{ 
  using System.IO;
  using System.Reflection;

  internal static class MyLogger
  {
    /// <summary>
    /// The static constructor runs before the first Get call, so the variables are in place before
    /// any logger use.
    /// </summary>
    static MyLogger()
    {
      NLog.LogManager.Configuration.Variables["fullname"] = Path.GetFileNameWithoutExtension(Assembly.GetCallingAssembly().Location) ?? "";
      NLog.LogManager.Configuration.Variables["logdir"] = "Valnevia.OPC.Plugin.Om.ObroTia";
    }

    public static NLog.Logger Get()
    {
      return NLog.LogManager.GetLogger("FullNamedFile");
    }
  }
}

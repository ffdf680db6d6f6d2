/*
 * Assembly attribute naming log4net config files, one for normal runs and one when a debugger is
 * attached. Relative paths resolve against the assembly's directory. With OverrideXmlConfigFiles,
 * true by default, the chosen file also becomes the AppDomain config file.
 */
using System;

namespace JetBrains.Container
{
  [global::System.AttributeUsage(global::System.AttributeTargets.Assembly, AllowMultiple=false)]
  public class Log4NetDefaultConfigAttribute : Attribute
  {
    public readonly string ConfigPath;
    public readonly string DebugConfigPath;
    private bool myOverrideFiles = true;
    public bool OverrideXmlConfigFiles
    {
      get { return myOverrideFiles; }
      set { myOverrideFiles = value; }
    }

    public Log4NetDefaultConfigAttribute(string configPath, string debugConfigPath)
    {
      ConfigPath = configPath;
      DebugConfigPath = debugConfigPath;
    }
  }
}

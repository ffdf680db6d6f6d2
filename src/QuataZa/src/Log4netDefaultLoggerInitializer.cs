using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using log4net;
using log4net.Config;
using log4net.Repository;

namespace JetBrains.Container
{
  public class Log4netDefaultLoggerInitializer : ILoggerInitializer
  {
    public static readonly Assembly REPO_ASSEMBLY = typeof(Log4netDefaultLoggerInitializer).Assembly;
    private bool isInitialized;
    public bool IsInitialized
    {
      get { return isInitialized; }
    }

    public void InitializeLogging()
    {
      ILog logger = LogManagerHelper.GetCurrentClassLogger();

      Assembly callingAssembly = CallingAssembly();
      object[] attrs = callingAssembly.GetCustomAttributes(typeof (Log4NetDefaultConfigAttribute), false);
      if (attrs.Length == 0)
      {
        FileInfo configName = new FileInfo(AppDomain.CurrentDomain.FriendlyName + ".config");
        if (!configName.Exists)
        {
          isInitialized = false;
          logger.DebugFormat("Config file {0} could not be found. Can't initialize logging", configName.FullName);
          return;
        }

        try
        {
          LogManager.ResetConfiguration(REPO_ASSEMBLY);
          isInitialized = true;
          XmlConfigurator.ConfigureAndWatch(configName);
          return;
        }
        catch (Exception e)
        {
          isInitialized = false;
          logger.Error("Can't read log config file " + configName.FullName, e);
          throw;
        }
      }

      Log4NetDefaultConfigAttribute configAttribute = (Log4NetDefaultConfigAttribute) attrs[0];

      string assemblyBase = Path.GetDirectoryName(new Uri(callingAssembly.CodeBase).LocalPath);
      string configFileName = IsDebuggerAttached ? configAttribute.DebugConfigPath : configAttribute.ConfigPath;
      FileInfo customConfigFile;
      if (Path.IsPathRooted(configFileName))
        customConfigFile = new FileInfo(configFileName);
      else
        customConfigFile = new FileInfo(Path.Combine(assemblyBase, configFileName));

      if (!customConfigFile.Exists)
      {
        isInitialized = false;
        logger.DebugFormat("Config file {0} could not be found. Can't initialize logging", customConfigFile.FullName);
        return;
      }

      LogManager.ResetConfiguration(REPO_ASSEMBLY);
      isInitialized = true;

      if(configAttribute.OverrideXmlConfigFiles)
        AppDomain.CurrentDomain.SetData("APP_CONFIG_FILE", customConfigFile.FullName);
      
      XmlConfigurator.ConfigureAndWatch(customConfigFile);

      logger.DebugFormat("Logging configured with file {0}", customConfigFile.FullName);
    }

    /// <summary>
    /// The first assembly on the stack outside this library, which calls it directly or through the container
    /// </summary>
    private static Assembly CallingAssembly()
    {
      foreach (StackFrame frame in new StackTrace().GetFrames())
      {
        Type type = frame.GetMethod().DeclaringType;
        if (type != null && type.Assembly != REPO_ASSEMBLY)
          return type.Assembly;
      }
      return REPO_ASSEMBLY;
    }

    public bool IsDebuggerAttached
    {
#if !PocketPC
      get { return Debugger.IsAttached; }
#else
      get { return false; }
#endif
    }

    public void ShutdownLogging(ILog logger, ILoggerRepository loggerRepository)
    {
      if (logger.IsDebugEnabled) logger.Debug("Shutdowning logging engine...");
      loggerRepository.Shutdown();
    }

    public void ShutdownLogging()
    {
      this.ShutdownLogging(LogManagerHelper.GetCurrentClassLogger(), LogManager.GetRepository(REPO_ASSEMBLY));
    }
  }
}

/*
 * Entry-point helper: builds a QuataZa container and recursively binds the given assemblies. It
 * then resolves the single IApplication component and returns its Run result as the exit code.
 */
using System;
using System.Reflection;

namespace JetBrains.Container
{
  public class ComponentsExecutable
  {
    public static int Main(string[] args, params Assembly[] assemblies)
    {
      return Main(args, new Log4netDefaultLoggerInitializer(), assemblies);
    }
    public static int Main(string[] args, ILoggerInitializer loggerInitializer, params Assembly[] assemblies)
    {
      using (QuataZa components = new QuataZa(loggerInitializer))
      {
        foreach (Assembly assembly in assemblies)
          components.Binder.BindAssemblyRecursive(assembly);

        // Only resolution and Run failures are printed and turned into -1; errors from building
        // the container or binding propagate, and the using block disposes the container either
        // way.
        try
        {
          IApplication application = (IApplication) components.GetComponent(typeof (IApplication));
          return application.Run(args);
        }
        catch (Exception e)
        {
          Console.Out.WriteLine("Unhandled exception: " + e);
          return -1;
        }
      }
    }
  }
}

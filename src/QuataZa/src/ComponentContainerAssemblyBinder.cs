/*
 * Finds component classes in assemblies and adds them to a ComponentContainer. An assembly is
 * scanned only if it carries AssemblyWithComponentsAttribute; then each type marked
 * ComponentImplementationAttribute is added. From construction until Dispose it also listens to
 * the AppDomain's AssemblyLoad event, so marked assemblies loaded later are bound automatically.
 * It also pulls in files named by DependentAssemblyWithComponentsAttribute and, in recursive mode,
 * referenced assemblies. Repeat scans are avoided by full assembly name, and path-based calls by
 * full file path.
 */
using System;
using System.IO;
using System.Reflection;
using JetBrains.Container.Utils;
using log4net;
using log4net.Core;

namespace JetBrains.Container
{
  public class ComponentContainerAssemblyBinder : IComponentContainerAssemblyBinder, IDisposable
  {
    private static readonly ILog LOG = LogManagerHelper.GetCurrentClassLogger();

    private readonly ComponentContainer myContainer;
    private readonly AssemblyLoadEventHandler myAssemblyLoadEventHandler;

    /// <summary>
    /// Full paths already given to BindAssembly(string), recorded even when loading failed, so that
    /// file is not tried again.
    /// </summary>
    readonly Hashset myLoadedAssemblyFiles = new Hashset();
    /// <summary>
    /// Full names of assemblies whose types have been scanned.
    /// </summary>
    readonly Hashset myLoadedAssemblyNames = new Hashset();
    
    public ComponentContainerAssemblyBinder(ComponentContainer container)
    {
      myContainer = container;
      myAssemblyLoadEventHandler = OnAssemblyLoad;
      // The handler is kept in a field so Dispose can detach it.
      AppDomain.CurrentDomain.AssemblyLoad += myAssemblyLoadEventHandler;

      DebugDumpAssemblies();
    }

    private static void DebugDumpAssemblies()
    {
      using(log4net.NDC.Push("Currently loaded assemblies"))
      {
        LOG.Debug("--- BEGIN currently loaded assemblies");
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
          LOG.DebugFormat("{0} from {1}", assembly.FullName, GetAssemblyCodebase(assembly));

        LOG.Debug("--- END currently loaded assemblies");
      }
    }

    /// <summary>
    /// Any exception reading CodeBase yields the placeholder text, so the debug logging cannot fail
    /// on it.
    /// </summary>
    private static string GetAssemblyCodebase(Assembly assembly)
    {
      string assemblyCodebase = "not available";
      try
      {
        assemblyCodebase = assembly.CodeBase;
      }
      catch {}
      return assemblyCodebase;
    }

    /// <summary>
    /// Each wildcard is searched in the directory of this binder's own assembly file, not the bound
    /// one. Each match is loaded and bound, and failures are logged at debug level and skipped.
    /// </summary>
    private void BindDependentAssemblies(Assembly assembly)
    {
      object[] dependents = assembly.GetCustomAttributes(typeof (DependentAssemblyWithComponentsAttribute), true);
      foreach (DependentAssemblyWithComponentsAttribute a in dependents)
      {
        string startupDir = Path.GetDirectoryName(new Uri(GetType().Assembly.CodeBase).LocalPath);
        foreach (string fileName in Directory.GetFiles(startupDir, a.NameWoildcard))
        {
          try
          {
            BindAssembly(Assembly.LoadFrom(fileName));
          }
          catch(Exception e)
          {
            LOG.Debug("Failed to load assembly from " + fileName + " ", e);
          }
        }
      }
    }

    /// <summary>
    /// Binds single assembly
    /// </summary>
    /// <param name="assembly">assembly</param>
    public void BindAssembly(Assembly assembly)
    {
      // Runs before the marker and name checks, so dependents are searched on every call, even for
      // unmarked or already bound assemblies.
      BindDependentAssemblies(assembly);

      if (!CanAssemblyContainComponents(assembly))
      {
        LOG.DebugFormat("Skipped binding assembly {0}: no AssemblyWithComponents attribute found", assembly.FullName);
        return;
      }

      string name = assembly.GetName().FullName;
      if (myLoadedAssemblyNames.Contains(name))
        return;
      // Recorded before the type scan, so a nested call for the same assembly during the scan
      // returns at once.
      myLoadedAssemblyNames.Add(name);

      foreach (Type type in Types(assembly))
      {
        // Only types declaring the attribute directly qualify; it is not inherited.
        object[] attr = type.GetCustomAttributes(typeof (ComponentImplementationAttribute), false);
        if(attr.Length>0)
          myContainer.AddComponent(type);
      }
    }

    /// <summary>
    /// When some types fail to load, the loader errors are logged and the loadable types are still
    /// returned, with the null entries dropped.
    /// </summary>
    private static Type[] Types(Assembly assembly)
    {
      try
      {
        return assembly.GetTypes();
      } catch(ReflectionTypeLoadException e)
      {
        foreach (Exception exception in e.LoaderExceptions)
          LOG.ErrorFormat("Failed to load type from {0}: {1}", assembly.FullName, exception);
        return Array.FindAll(e.Types, delegate(Type type) { return type != null; });
      }
    }

    /// <summary>
    /// Binds methos caller's assembly and all dependent one assemblies
    /// </summary>
    public void BindExecutingAssemblyRecursive()
    {
      BindAssemblyRecursive(Assembly.GetCallingAssembly());
    }

    /// <summary>
    /// Binds methos all dependent one assemblies
    /// </summary>
    public void BindAssemblyRecursive(Assembly assembly)
    {
      // Recursion stops at unmarked assemblies, so references are followed only through chains of
      // marked ones. BindAssembly's name check prevents rescanning, but references are walked
      // again on each path that reaches an assembly.
      if (!CanAssemblyContainComponents(assembly))
        return;

      BindAssembly(assembly);

      foreach (AssemblyName name in assembly.GetReferencedAssemblies())
      {
        Assembly reference = null;
        try
        {
          reference = Assembly.Load(name);
        }
        catch (Exception e)
        {
          // A reference that fails to load is logged as a warning and skipped.
          LOG.WarnFormat("Can't load referenced assembly {0} (from {1}): {2}", name.FullName, assembly.FullName, e);
          continue;
        }
        if (reference != null) 
          BindAssemblyRecursive(reference);
      }
    }

    public bool CanAssemblyContainComponents(Assembly assembly)
    {
      return assembly.GetCustomAttributes(typeof (AssemblyWithComponentsAttribute), false).Length > 0;
    }

    /// <summary>
    /// Binds all components from single file
    /// </summary>
    public void BindAssembly(string file)
    {
      // Normalized so relative and absolute forms of one file count once.
      file = Path.GetFullPath(file);

      if (myLoadedAssemblyFiles.Contains(file))
        return;

      try
      {
        // Load and bind errors are logged here instead of thrown.
        BindAssembly(Assembly.LoadFile(file));
      } catch (Exception e)
      {
        LOG.Error(e.Message, e);
      }
      myLoadedAssemblyFiles.Add(file);
    }

    /// <summary>
    /// Performs a clean-up action
    /// </summary>
    public void Dispose()
    {
      AppDomain.CurrentDomain.AssemblyLoad -= myAssemblyLoadEventHandler;
    }

    /// <summary>
    /// Runs for every assembly loaded while subscribed, including those this class loads itself. It
    /// binds marked ones without following their references.
    /// </summary>
    private void OnAssemblyLoad(object sender, AssemblyLoadEventArgs args)
    {
      Assembly loadedAssembly = args.LoadedAssembly;
      LOG.DebugFormat("OnLoadAssembly: {0} from {1}", loadedAssembly.FullName, GetAssemblyCodebase(loadedAssembly));
      if (CanAssemblyContainComponents(loadedAssembly))
        BindAssembly(loadedAssembly);
    }
  }
}

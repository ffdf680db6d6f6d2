using System.Reflection;

namespace JetBrains.Container
{
  /// <summary>
  /// Only assemblies marked AssemblyWithComponents are scanned. Binding an assembly name or file
  /// path a second time has no further effect.
  /// </summary>
  public interface IComponentContainerAssemblyBinder
  {
    /// <summary>
    /// Binds method's caller assembly and all it's dependant assemblies.
    /// Could be used to initialize components from application main entry point (usually - from Main method that does not have a container yet).
    /// </summary>
    void BindExecutingAssemblyRecursive();
    /// <summary>
    /// Binds all components from assembly and all it's dependant assembly
    /// </summary>
    void BindAssemblyRecursive(Assembly assembly);
    /// <summary>
    /// Checks if an assemply contains components to bind
    /// </summary>
    /// <param name="assembly">Assembly to check</param>
    /// <returns>true if assemly contains components</returns>
    bool CanAssemblyContainComponents(Assembly assembly);
    /// <summary>
    /// Binds all components from single file
    /// </summary>
    /// <param name="file">assembly file</param>
    void BindAssembly(string file);
    /// <summary>
    /// Binds all components from single file
    /// </summary>
    /// <param name="assembly">assembly</param>
    void BindAssembly(Assembly assembly);

    /// <summary>
    /// Performs a clean-up action
    /// </summary>
    void Dispose();
  }
}

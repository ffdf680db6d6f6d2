/*
 * Abstract container that keeps one process-wide instance in a static field. A subclass sets it
 * through RegisterInstance and clears it through DisposeInstance. Instance returns it or throws if
 * none is set, and registering a second container before the first is cleared also throws.
 */
using System;
using System.Collections;
using log4net;

namespace JetBrains.Container
{
  public abstract class ContainerBase : IContainer
  {
    private static readonly ILog LOG = LogManagerHelper.GetCurrentClassLogger();
    /// <summary>
    /// A single slot for all subclasses, since the field is static on the base class.
    /// </summary>
    private static IContainer containerInstance;

    public static IContainer Instance
    {
      get
      {
        if (containerInstance == null)
        {
          LOG.Error("ContainerBase.Instance: Container not yet initialized");
          throw new ComponentContainerException("ContainerBase.Instance: Container not yet initialized");
        }
        return containerInstance;
      }
    }

    public abstract IComponentContainerAssemblyBinder Binder { get; }

    public abstract object GetComponent(Type type);

    public abstract ArrayList GetComponents(Type type);

    public abstract void RegisterComponent(object component);

    public abstract void RegisterComponent(object instance, bool dispose);

    public abstract event OnGetComponentDelegate OnGetComponent;

    protected static void RegisterInstance(IContainer instance)
    {
      if (containerInstance != null)
      {
        LOG.Error("ContainerBase.RegisterInstance: container has been already defined");
        throw new ComponentContainerException("ContainerBase.RegisterInstance: container has been already defined");
      }

      containerInstance = instance;
    }

    /// <summary>
    /// Clears the slot whatever instance is passed; the argument is not compared with the stored
    /// one, and an empty slot throws.
    /// </summary>
    protected static void DisposeInstance(IContainer instance)
    {
      if (containerInstance == null)
      {
        LOG.Error("ContainerBase.DisposeInstance: Container not yet initialized");
        throw new ComponentContainerException("ContainerBase.DisposeInstance: Container not yet initialized");
      }

      containerInstance = null;
    }

    public abstract void Dispose();
  }
}

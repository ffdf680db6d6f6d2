/*
 * Ready-made container. It sets up logging, creates a ComponentContainer with an assembly binder
 * and both attribute binders, and publishes itself as the process-wide instance. It registers the
 * logging initializer and itself as components so they can be injected as constructor parameters.
 * Other calls forward to the inner container.
 */
using System;
using System.Collections;
using log4net;

namespace JetBrains.Container
{
  public class QuataZa : ContainerBase
  {
    private static readonly ILog LOG = LogManagerHelper.GetCurrentClassLogger();
    private readonly ComponentContainer myContainer;
    private readonly ComponentContainerAssemblyBinder myBinder;
    private readonly ILoggerInitializer myLoggingInitializer;

    public QuataZa() : this(new Log4netDefaultLoggerInitializer()) {}

    public QuataZa(ILoggerInitializer loggingInitializer)
    {
      myLoggingInitializer = loggingInitializer;
      // Logging is configured first so log calls made by everything built below use it.
      myLoggingInitializer.InitializeLogging();

      myContainer = new ComponentContainer();
      myBinder = new ComponentContainerAssemblyBinder(myContainer);

      // These binders aren't stored; the container's event delegates keep them alive and active.
      new EnshureLoadedBinder(myContainer);
      new LoadedAfterBinder(myContainer);

      // Throws if another container is already registered.
      RegisterInstance(this);

      // Registered with dispose set to false so the inner container's Dispose won't dispose the
      // initializer or this container.
      myContainer.RegisterComponent(myLoggingInitializer, false);
      myContainer.RegisterComponent(this, false);
      LOG.Info("Components started");
    }

    public override IComponentContainerAssemblyBinder Binder
    {
      get { return myBinder; }
    }
    
    public override object GetComponent(Type type)
    {
      return myContainer.GetComponent(type);
    }

    public override ArrayList GetComponents(Type type)
    {
      // The inner container returns its live internal list, so the wrapper keeps callers from
      // changing container state.
      return ArrayList.ReadOnly(myContainer.GetComponents(type));
    }

    public override void RegisterComponent(object component)
    {
      RegisterComponent(component, true);
    }

    /// <summary>
    /// Clears the global slot and stops automatic binding before disposing components newest first.
    /// Logging shuts down last so disposal errors can still be logged.
    /// </summary>
    public override void Dispose()
    {
      DisposeInstance(this);
      myBinder.Dispose();
      myContainer.Dispose();
      if (myLoggingInitializer.IsInitialized)
        myLoggingInitializer.ShutdownLogging();
    }

    public override event OnGetComponentDelegate OnGetComponent
    {
      add { myContainer.OnGetComponent += value; }
      remove { myContainer.OnGetComponent -= value; }
    }

    public override void RegisterComponent(object instance, bool dispose)
    {
      // Rejected before the inner container calls GetType on it.
      if (instance == null)
        throw new ArgumentNullException("instance");

      LOG.InfoFormat("Component {0} registered", instance.GetType().FullName);
      myContainer.RegisterComponent(instance, dispose);
    }
  }
}

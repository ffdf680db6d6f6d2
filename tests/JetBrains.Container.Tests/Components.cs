/*
 * Declares the components and plain types that the container tests resolve, each shaped to
 * exercise one behaviour: single and multiple implementations, an internal constructor, a
 * constructor cycle, type mapping, load ordering, self-referencing order attributes, disposal,
 * logger shutdown, and an application whose exit code counts its arguments. The assembly
 * attributes mark the assembly for binding, name its log4net config and make the tests run one at
 * a time, which they need because only one container may be live at once.
 */
using System;
using System.Collections;
using JetBrains.Container;
using Xunit;

[assembly: AssemblyWithComponents]
[assembly: Log4NetDefaultConfig("log4net.test.config", "log4net.test.config")]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JetBrains.Container.Tests
{
  public interface IGreeter {}

  public abstract class GreeterBase {}

  [ComponentImplementation]
  public class Greeter : GreeterBase, IGreeter {}

  [ComponentImplementation]
  internal class Internal
  {
    public readonly IGreeter Greeter;

    /// <summary>
    /// Built through this internal constructor, and the tests expect the same Greeter instance that
    /// IGreeter resolves to.
    /// </summary>
    internal Internal(IGreeter greeter)
    {
      Greeter = greeter;
    }
  }

  public interface IPlugin {}

  [ComponentImplementation]
  public class PluginA : IPlugin {}

  [ComponentImplementation]
  public class PluginB : IPlugin {}

  [ComponentImplementation]
  public class Host
  {
    public readonly IPlugin[] Plugins;

    /// <summary>
    /// Receives every IPlugin component, PluginA and PluginB, so the tests expect two entries.
    /// </summary>
    public Host(IPlugin[] plugins)
    {
      Plugins = plugins;
    }
  }

  /// <summary>
  /// Chicken and Egg each need the other to be built first, so resolving either is expected to
  /// fail.
  /// </summary>
  [ComponentImplementation]
  public class Chicken
  {
    public Chicken(Egg egg) {}
  }

  [ComponentImplementation]
  public class Egg
  {
    public Egg(Chicken chicken) {}
  }

  [MapType(typeof(Greeter))]
  public interface IMapped {}

  /// <summary>
  /// Records the components in the order they are created or disposed
  /// </summary>
  public class Journal : ArrayList {}

  [ComponentImplementation]
  public class Early
  {
    public Early(Journal journal)
    {
      journal.Add(GetType());
    }
  }

  /// <summary>
  /// Only Middle is requested in the ordering test, and the Journal is expected to show Early,
  /// Middle, Late.
  /// </summary>
  [ComponentImplementation]
  [EnsureLoaded(typeof(Early))]
  [LoadAfter(typeof(Late))]
  public class Middle
  {
    public Middle(Journal journal)
    {
      journal.Add(GetType());
    }
  }

  [ComponentImplementation]
  public class Late
  {
    public Late(Journal journal)
    {
      journal.Add(GetType());
    }
  }

  /// <summary>
  /// Each of these interfaces names itself in its order attribute, so resolving either is expected
  /// to throw.
  /// </summary>
  [EnsureLoaded(typeof(IEnsureLoop))]
  public interface IEnsureLoop {}

  [LoadAfter(typeof(ILoadAfterLoop))]
  public interface ILoadAfterLoop {}

  public class Disposable : IDisposable
  {
    private readonly Journal myJournal;

    public Disposable(Journal journal)
    {
      myJournal = journal;
    }

    public void Dispose()
    {
      myJournal.Add(this);
    }
  }

  /// <summary>
  /// Reports itself as always initialized and records whether ShutdownLogging ran, so the disposal
  /// test can check it.
  /// </summary>
  public class RecordingLoggerInitializer : ILoggerInitializer
  {
    public bool WasShutDown;

    public bool IsInitialized
    {
      get { return true; }
    }

    public void InitializeLogging() {}

    public void ShutdownLogging()
    {
      WasShutDown = true;
    }
  }

  [ComponentImplementation]
  public class Application : IApplication
  {
    public int Run(string[] args)
    {
      // The exit code is the argument count, so Main with "a" and "b" returns 2.
      return args.Length;
    }
  }
}

/*
 * Checks the container end to end through xUnit facts, each building its own QuataZa and disposing
 * it with using, because only one instance may be live at a time. BoundContainer binds this test
 * assembly so its marked components resolve. Other facts reach the fixture assembly by reference,
 * by file, as it loads, or through dynamic assemblies built with Reflection.Emit. The facts cover
 * resolution and sharing, type mapping, implementation filtering, load ordering and loop
 * detection, disposal order and logger shutdown, running an IApplication, and finding a log4net
 * config.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading.Tasks;
using Fixture;
using log4net;
using log4net.Appender;
using log4net.Repository;
using Xunit;

namespace JetBrains.Container.Tests
{
  public class ContainerTests
  {
    private static QuataZa BoundContainer()
    {
      QuataZa container = new QuataZa();
      // Binds this assembly, which carries AssemblyWithComponents, so its marked components become
      // resolvable.
      container.Binder.BindAssembly(typeof(ContainerTests).Assembly);
      return container;
    }

    [Fact]
    public void ResolvesComponents()
    {
      using (QuataZa container = BoundContainer())
      {
        // IGreeter has one implementation, and the same instance comes back for Greeter, for its
        // base and as Internal's dependency, so each component is created once per container.
        object greeter = container.GetComponent(typeof(IGreeter));
        Assert.IsType<Greeter>(greeter);
        Assert.Same(greeter, container.GetComponent(typeof(Greeter)));
        Assert.Same(greeter, container.GetComponent(typeof(GreeterBase)));
        Assert.Same(greeter, ((Internal) container.GetComponent(typeof(Internal))).Greeter);
        Assert.Equal(2, ((Host) container.GetComponent(typeof(Host))).Plugins.Length);

        Journal journal = new Journal();
        // A registered instance is returned as it is when its own type is requested.
        container.RegisterComponent(journal);
        Assert.Same(journal, container.GetComponent(typeof(Journal)));

        // IPlugin has two implementations, so a single GetComponent throws, IServiceProvider has
        // none, and Chicken's cycle never completes.
        Assert.Throws<ComponentContainerException>(() => container.GetComponent(typeof(IPlugin)));
        Assert.Throws<ComponentContainerException>(() => container.GetComponent(typeof(IServiceProvider)));
        Assert.Throws<ComponentContainerException>(() => container.GetComponent(typeof(Chicken)));
      }
    }

    [Fact]
    public void MapsType()
    {
      using (QuataZa container = BoundContainer())
        Assert.Same(container.GetComponent(typeof(Greeter)), container.GetComponent(typeof(IMapped)));
    }

    [Fact]
    public void FiltersImplementations()
    {
      using (QuataZa container = BoundContainer())
      {
        // The handler sees the requested type with its candidates. Returning an array replaces
        // them, and returning null keeps them, which is why PluginA is still found by its own
        // type.
        container.OnGetComponent += delegate(Type interfaceType, ArrayList implementationTypes)
        {
          return interfaceType == typeof(IPlugin) ? new Type[] {typeof(PluginB)} : null;
        };
        Assert.IsType<PluginB>(Assert.Single(container.GetComponents(typeof(IPlugin))));
        Assert.IsType<PluginA>(Assert.Single(container.GetComponents(typeof(PluginA))));
      }
    }

    [Fact]
    public void LoadsInOrder()
    {
      using (QuataZa container = BoundContainer())
      {
        Journal journal = new Journal();
        container.RegisterComponent(journal);
        // Only Middle is requested, and Early and Late are created because of Middle's attributes.
        container.GetComponent(typeof(Middle));
        Assert.Equal(new object[] {typeof(Early), typeof(Middle), typeof(Late)}, journal.ToArray());

        // Both interfaces name themselves, so ordering cannot be settled and GetComponents throws
        // instead of looping.
        Assert.Throws<ComponentContainerException>(() => container.GetComponents(typeof(IEnsureLoop)));
        Assert.Throws<ComponentContainerException>(() => container.GetComponents(typeof(ILoadAfterLoop)));
      }
    }

    [Fact]
    public void BindsAssemblies()
    {
      Type fixtureComponent = typeof(FixtureComponent); // the fixture is loaded before any binder listens
      using (QuataZa container = BoundContainer())
      {
        // Binding only this assembly leaves the fixture's component out, and the recursive bind is
        // expected to reach the referenced fixture assembly.
        Assert.Empty(container.GetComponents(fixtureComponent));
        container.Binder.BindExecutingAssemblyRecursive();
        Assert.Single(container.GetComponents(fixtureComponent));
      }

      // This run-only assembly lacks AssemblyWithComponents but names the pattern "Fix*.dll". Its
      // own marked type stays unbound, while the fixture matching the pattern is bound.
      AssemblyBuilder plain = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("Plain"), AssemblyBuilderAccess.Run);
      plain.SetCustomAttribute(new CustomAttributeBuilder(typeof(DependentAssemblyWithComponentsAttribute).GetConstructor(new Type[] {typeof(string)}), new object[] {"Fix*.dll"}));
      TypeBuilder plainType = plain.DefineDynamicModule("Plain").DefineType("PlainComponent", TypeAttributes.Public);
      CustomAttributeBuilder componentAttribute = new CustomAttributeBuilder(typeof(ComponentImplementationAttribute).GetConstructor(Type.EmptyTypes), new object[0]);
      plainType.SetCustomAttribute(componentAttribute);
      Type plainComponent = plainType.CreateType();
      using (QuataZa container = new QuataZa())
      {
        container.Binder.BindAssembly(plain);
        Assert.Empty(container.GetComponents(plainComponent));
        Assert.Single(container.GetComponents(fixtureComponent));
      }

      string file = Path.Combine(AppContext.BaseDirectory, "Fixture.dll");
      // The type is looked up in the file-loaded assembly, so the check refers to that load and
      // not to the referenced one.
      Type fileComponent = Assembly.LoadFile(file).GetType(fixtureComponent.FullName);
      using (QuataZa container = new QuataZa())
      {
        // Binding the config file, which is not an assembly, must not throw before the real file
        // is bound.
        container.Binder.BindAssembly(Path.Combine(AppContext.BaseDirectory, "log4net.test.config"));
        container.Binder.BindAssembly(file);
        Assert.Single(container.GetComponents(fileComponent));
      }

      // The copy under a new name is loaded only after the container exists, so its component must
      // be found through binding as the assembly loads.
      string copy = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dll");
      File.Copy(file, copy);
      using (QuataZa container = new QuataZa())
        Assert.Single(container.GetComponents(Assembly.LoadFile(copy).GetType(fixtureComponent.FullName)));
      File.Delete(copy);

      // LoadableComponent sits in the same saved file as a type that cannot load, and it must
      // still be found, so one failing type does not stop the rest from binding.
      PersistedAssemblyBuilder missing = new PersistedAssemblyBuilder(new AssemblyName("Missing"), typeof(object).Assembly);
      TypeBuilder missingBase = missing.DefineDynamicModule("Missing").DefineType("MissingBase", TypeAttributes.Public);
      missingBase.CreateType();
      PersistedAssemblyBuilder broken = new PersistedAssemblyBuilder(new AssemblyName("Broken"), typeof(object).Assembly);
      broken.SetCustomAttribute(new CustomAttributeBuilder(typeof(AssemblyWithComponentsAttribute).GetConstructor(Type.EmptyTypes), new object[0]));
      ModuleBuilder module = broken.DefineDynamicModule("Broken");
      module.DefineType("BrokenType", TypeAttributes.Public, missingBase).CreateType(); // Missing is never saved, so this type fails to load
      TypeBuilder loadable = module.DefineType("LoadableComponent", TypeAttributes.Public);
      loadable.SetCustomAttribute(componentAttribute);
      loadable.CreateType();
      string brokenFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".dll");
      broken.Save(brokenFile);
      using (QuataZa container = new QuataZa())
        Assert.Single(container.GetComponents(Assembly.LoadFile(brokenFile).GetType("LoadableComponent")));
      File.Delete(brokenFile);
    }

    [Fact]
    public void QuataZaHoldsAndDisposes()
    {
      RecordingLoggerInitializer initializer = new RecordingLoggerInitializer();
      Journal journal = new Journal();
      Disposable first = new Disposable(journal);
      Disposable second = new Disposable(journal);
      // Passing the initializer makes it the container's ILoggerInitializer. While this container
      // lives it is ContainerBase.Instance, and a second construction throws.
      using (QuataZa container = new QuataZa(initializer))
      {
        Assert.Same(container, ContainerBase.Instance);
        Assert.Throws<ComponentContainerException>(() => new QuataZa(initializer));
        Assert.Same(container, container.GetComponent(typeof(IContainer)));
        Assert.Same(initializer, container.GetComponent(typeof(ILoggerInitializer)));
        // GetComponents hands back a read-only list.
        Assert.True(container.GetComponents(typeof(IContainer)).IsReadOnly);
        Assert.Throws<ArgumentNullException>(() => container.RegisterComponent(null));

        // first and second are registered for disposal. The third passes false and is never
        // disposed, so it never enters the Journal.
        container.RegisterComponent(first);
        container.RegisterComponent(second);
        container.RegisterComponent(new Disposable(journal), false);
      }
      // Disposal runs in reverse registration order, second before first. Afterwards Instance
      // throws and the logger initializer has been shut down.
      Assert.Equal(new object[] {second, first}, journal.ToArray());
      Assert.Throws<ComponentContainerException>(() => ContainerBase.Instance);
      Assert.True(initializer.WasShutDown);
    }

    [Fact]
    public void RunsApplication()
    {
      // Main returns Application.Run's result, here the count of two arguments.
      Assert.Equal(2, ComponentsExecutable.Main(new string[] {"a", "b"}, typeof(ContainerTests).Assembly));

      TextWriter console = Console.Out;
      StringWriter output = new StringWriter();
      // Main without an assembly is expected to write the unhandled ComponentContainerException to
      // Console.Out and return -1, so output is captured and Console.Out is restored in finally.
      Console.SetOut(output);
      try
      {
        Assert.Equal(-1, ComponentsExecutable.Main(new string[0]));
      }
      finally
      {
        Console.SetOut(console);
      }
      Assert.StartsWith("Unhandled exception: " + typeof(ComponentContainerException).FullName, output.ToString());
    }

    [Fact]
    public void InitializesLogging()
    {
      string directory = Environment.CurrentDirectory;
      // A fresh current folder under the test output controls where <friendly name>.config is
      // looked for, and the old folder is restored in finally.
      Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "current")).FullName;
      try
      {
        Log4netDefaultLoggerInitializer initializer = new Log4netDefaultLoggerInitializer();
        string friendlyConfig = AppDomain.CurrentDomain.FriendlyName + ".config";
        // Removing any leftover file makes the first call find no config and stay uninitialized.
        File.Delete(friendlyConfig);
        Task.Run(initializer.InitializeLogging).Wait(); // called from the runtime, which names no config: <friendly name>.config in the current folder
        Assert.False(initializer.IsInitialized);
        File.Copy(Path.Combine(AppContext.BaseDirectory, "log4net.test.config"), friendlyConfig);
        Task.Run(initializer.InitializeLogging).Wait();
        Assert.True(initializer.IsInitialized);
        File.Delete(friendlyConfig);

        // The repository's appenders are inspected while the container lives and again after it is
        // disposed.
        ILoggerRepository repository = LogManager.GetRepository(Log4netDefaultLoggerInitializer.REPO_ASSEMBLY);
        MemoryAppender memory;
        using (new QuataZa(initializer)) // through the container, this assembly names log4net.test.config, which stands beside it, not in the current folder
        {
          Assert.True(initializer.IsInitialized);
          // The test config is expected to set up exactly one appender, a MemoryAppender.
          memory = (MemoryAppender) Assert.Single(repository.GetAppenders());
        }
        // The container logs under its own type name while alive, and after disposal the
        // repository holds no appenders.
        Assert.Contains(memory.GetEvents(), e => e.LoggerName == typeof(QuataZa).FullName);
        Assert.Empty(repository.GetAppenders());
      }
      finally
      {
        Environment.CurrentDirectory = directory;
      }
    }
  }
}

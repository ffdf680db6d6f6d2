/*
 * Greets each command-line argument on its own line. Main hands the arguments and this assembly to
 * ComponentsExecutable. GreetingApplication runs as the IApplication with an IGreeter component
 * passed to its constructor, prints one greeting per name and returns 0.
 */
using System;
using JetBrains.Container;

[assembly: AssemblyWithComponents]

namespace Example
{
  public interface IGreeter
  {
    string Greet(string name);
  }

  [ComponentImplementation]
  public class Greeter : IGreeter
  {
    public string Greet(string name)
    {
      // Greet("world") gives "Hello, world!", and an empty name gives "Hello, !".
      return "Hello, " + name + "!";
    }
  }

  [ComponentImplementation]
  public class GreetingApplication : IApplication
  {
    private readonly IGreeter myGreeter;

    public GreetingApplication(IGreeter greeter)
    {
      myGreeter = greeter;
    }

    public int Run(string[] args)
    {
      foreach (string name in args)
        Console.WriteLine(myGreeter.Greet(name));
      return 0;
    }
  }

  public class Program
  {
    public static int Main(string[] args)
    {
      return ComponentsExecutable.Main(args, typeof(Program).Assembly);
    }
  }
}

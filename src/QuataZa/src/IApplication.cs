/*
 * Entry component that ComponentsExecutable resolves; Run's result becomes the exit code.
 */
namespace JetBrains.Container
{
  public interface IApplication
  {
    int Run(string[] args);
  }
}

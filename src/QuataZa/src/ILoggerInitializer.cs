/*
 * Starts and stops logging; QuataZa calls shutdown only when IsInitialized is true.
 */
namespace JetBrains.Container
{
  public interface ILoggerInitializer
  {
    bool IsInitialized { get; }
    void InitializeLogging();
    void ShutdownLogging();
  }
}

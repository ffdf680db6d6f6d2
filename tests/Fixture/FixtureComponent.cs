using JetBrains.Container;

[assembly: AssemblyWithComponents]

namespace Fixture
{
  /// <summary>
  /// The one component of the tests' fixture assembly, which the tests bind by reference, by file and as it loads
  /// </summary>
  [ComponentImplementation]
  public class FixtureComponent
  {}
}

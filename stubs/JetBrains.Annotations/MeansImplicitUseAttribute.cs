// Stand-in for the one attribute of JetBrains.Annotations (the maker's own package, not used here)
// that the code names: it only marks a type as used implicitly and does nothing at run time.
using System;

namespace JetBrains.Annotations
{
  [AttributeUsage(AttributeTargets.All)]
  internal sealed class MeansImplicitUseAttribute : Attribute
  {}
}

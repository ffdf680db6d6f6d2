/*
 * Marks a class the assembly binder adds as a component; subclasses don't inherit it.
 */
using System;

namespace JetBrains.Container
{
  [global::System.AttributeUsage(AttributeTargets.Class, Inherited = false)]
  [JetBrains.Annotations.MeansImplicitUse]
  public class ComponentImplementationAttribute : Attribute
  {}
}

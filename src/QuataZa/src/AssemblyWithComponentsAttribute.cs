/*
 * Marks an assembly whose types the assembly binder scans for components.
 */
using System;

namespace JetBrains.Container
{
  [global::System.AttributeUsage(global::System.AttributeTargets.Assembly, AllowMultiple=true)]
	public class AssemblyWithComponentsAttribute : Attribute
  {
  }
}

/*
 * Attribute read by LoadedAfterBinder. On a class or interface, it lists types whose components
 * are resolved right after the marked type. It may be repeated and is inherited.
 */
using System;

namespace JetBrains.Container
{
  [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Interface, AllowMultiple=true, Inherited=true)]
  public sealed class LoadAfter : Attribute
  {
    private readonly Type[] myTypesToEnsure;

    public Type[] TypesToEnsure
    {
      get { return myTypesToEnsure; }
    }

    public LoadAfter(params Type[] typesToEnsure)
    {
      myTypesToEnsure = typesToEnsure;
    }
  }
}

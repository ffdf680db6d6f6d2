/*
 * Attribute read by EnshureLoadedBinder: it lists types whose components are resolved just before
 * the marked class or interface. It may be repeated and is inherited.
 */
using System;

namespace JetBrains.Container{
  [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Interface, AllowMultiple=true, Inherited=true)]
  public sealed class EnsureLoaded : Attribute
  {
    private readonly Type[] myTypesToEnsure;

    public Type[] TypesToEnsure
    {
      get { return myTypesToEnsure; }
    }

    public EnsureLoaded(params Type[] typesToEnsure)
    {
      myTypesToEnsure = typesToEnsure;
    }
  }
}

/*
 * Marks a class or interface with another type it maps to, at most once and not inherited by
 * subclasses, and keeps that type read-only in MappedType.
 */
using System;

namespace JetBrains.Container
{
  [global::System.AttributeUsage(global::System.AttributeTargets.Class | global::System.AttributeTargets.Interface, AllowMultiple=false, Inherited=false)]
  public sealed class MapTypeAttribute : Attribute
  {
    private readonly Type myMappedType;

    public Type MappedType
    {
      get { return myMappedType; }
    }

    public MapTypeAttribute(Type mappedType)
    {
      myMappedType = mappedType;
    }
  }
}

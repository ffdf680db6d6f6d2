/*
 * Before the container resolves a type marked with EnsureLoaded, resolves every type the attribute
 * lists, so those components exist first. BinderBase supplies the attribute lookup and loop
 * detection.
 */
using System;

namespace JetBrains.Container
{
  public class EnshureLoadedBinder : BinderBase
  {
    public EnshureLoadedBinder(ComponentContainer container) : base(container)
    {
      myContainer.BeforeGetComponent += OnComponent;
    }

    protected override Type Attribute
    {
      get { return typeof (EnsureLoaded); }
    }

    protected override void ProcessAttribute(object attr)
    {
      Type[] typesToEnsure = ((EnsureLoaded) attr).TypesToEnsure;
      foreach (Type type in typesToEnsure)
      {
        myContainer.GetComponents(type);
      }
    }
  }
}

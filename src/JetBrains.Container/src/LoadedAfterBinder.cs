/*
 * Hooks AfterGetComponent so that after a type marked with LoadAfter is resolved, each type it
 * lists is resolved too. BinderBase reports cycles through these attributes.
 */
using System;

namespace JetBrains.Container
{
  public class LoadedAfterBinder : BinderBase
  {
    public LoadedAfterBinder(ComponentContainer container) : base(container)
    {
      myContainer.AfterGetComponent += OnComponent;
    }

    protected override Type Attribute
    {
      get { return typeof (LoadAfter); }
    }

    protected override void ProcessAttribute(object attr)
    {
      LoadAfter loadAfter = (LoadAfter) attr;
      foreach (Type type in loadAfter.TypesToEnsure)
      {
        myContainer.GetComponents(type);
      }
    }
  }
}

/*
 * Container contract exposing its assembly binder, plus delegates for lookup events and
 * implementation-filtering callbacks.
 */
using System;
using System.Collections;

namespace JetBrains.Container
{
  public delegate void DGetComponent(Type component);

  public interface IContainer : IComponentContainer
  {
    IComponentContainerAssemblyBinder Binder { get; }
  }

  public delegate Type[] OnGetComponentDelegate(Type interfaceType, ArrayList implementationTypes);
}

/*
 * Lookup, registration and filtering-callback contract of a component container, which is also
 * disposable.
 */
using System;
using System.Collections;

namespace JetBrains.Container
{
  public interface IComponentContainer : IDisposable
  {
    object GetComponent(Type type);
    ArrayList GetComponents(Type type);
    void RegisterComponent(object instance);
    void RegisterComponent(object instance, bool dispose);
    event OnGetComponentDelegate OnGetComponent;
  }
}

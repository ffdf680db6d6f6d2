/*
 * Shared logic for container hooks driven by a marker attribute. When a component type carrying
 * that attribute is resolved, each attribute instance goes to the subclass's ProcessAttribute.
 */
using System;
using System.Reflection;
using System.Text;
using JetBrains.Container.Utils;
using log4net;

namespace JetBrains.Container
{
  public abstract class BinderBase
  {
    private readonly ILog LOG;

    /// <summary>
    /// Holds the types whose attributes are being processed right now, so meeting one again means
    /// processing has led back to it.
    /// </summary>
    private readonly Hashset myStack = new Hashset();
    protected readonly ComponentContainer myContainer;

    protected BinderBase(ComponentContainer container)
    {
      LOG = LogManager.GetLogger(GetType());
      myContainer = container;
    }

    protected abstract Type Attribute { get; }

    protected abstract void ProcessAttribute(object attr);

    protected void OnComponent(Type component)
    {
      if(!component.IsDefined(Attribute, true))
        return;

      // Example: A lists B and B lists A; processing A resolves B, whose attribute resolves A
      // while A is still held.
      if(myStack.Contains(component))
      {
        StringBuilder stack = new StringBuilder();
        foreach (Type type in myStack.Values)
          stack.Append(type).Append(", ");

        string error = "Failed to process " + Attribute.Name + " attributes. Dependency loop occoured: " + stack;
        LOG.Error(error);
        throw new ComponentContainerException(error);
      }

      try
      {
        myStack.Add(component);
        foreach (object a in component.GetCustomAttributes(Attribute, true))
          ProcessAttribute(a);
      }
      finally
      {
        myStack.Remove(component);
      }
    }
  }
}

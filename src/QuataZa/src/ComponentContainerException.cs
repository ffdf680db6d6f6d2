/*
 * Exception the container classes throw for resolution and setup errors.
 */
using System;

namespace JetBrains.Container
{
  public class ComponentContainerException : Exception
  {
    public ComponentContainerException(string message) : base(message)
    {
    }
  }
}

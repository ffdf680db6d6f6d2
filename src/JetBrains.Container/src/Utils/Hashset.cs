/*
 * A minimal object set built on a Hashtable: the members are the keys and the stored values are
 * unused placeholders. Adding a member twice keeps one entry, and enumeration follows Hashtable
 * order, not insertion order.
 */
using System;
using System.Collections;

namespace JetBrains.Container.Utils
{
  internal class Hashset
  {
    private readonly Hashtable myValues = new Hashtable();
    public bool Contains(object o)
    {
      return myValues.ContainsKey(o);
    }
    public void Add(object o)
    {
      myValues[o] = this;
    }

    public void AddRange(IEnumerable os)
    {
      foreach (object o in os)
        Add(o);
    }

    public void Remove(object o)
    {
      myValues.Remove(o);
    }

    public ICollection Values
    {
      get { return myValues.Keys; }
    }

    public object[] ToArray(Type t)
    {
      return (object[]) new ArrayList(myValues.Keys).ToArray(t);
    }
  }
}

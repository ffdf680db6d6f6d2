/*
 * Maps each key to a list of values that grows on Put, keeping duplicates and insertion order per
 * key. Get on an unknown key returns one shared empty list instead of null, so anything added to
 * that list would show up under every missing key.
 */
using System.Collections;

namespace JetBrains.Container.Utils
{
  internal class OneToManyMap
  {
    private static readonly ArrayList EMPTY = new ArrayList(0);

    private readonly Hashtable myMap = new Hashtable();

    public void Put(object key, object value)
    {
      GetList(key).Add(value);
    }

    public ArrayList Get(object key)
    {
      ArrayList list = (ArrayList) myMap[key];
      return list == null ? EMPTY : list;
    }

    private ArrayList GetList(object key)
    {
      ArrayList list = (ArrayList) myMap[key];
      if (list == null)
      {
        list = new ArrayList(1);
        myMap.Add(key, list);
      }
      return list;
    }

    public bool Contains(object key)
    {
      return myMap.ContainsKey(key);
    }

    public void Clear()
    {
      myMap.Clear();
    }
  }
}

/*
 * Keeps component implementation types and their created instances, indexed by every interface and
 * base type outside the core library. AddComponent and RegisterComponent publish a type's
 * supertypes. GetComponents lazily constructs each published implementation of the requested type,
 * resolving constructor parameters recursively, and returns the instances stored under that type.
 * Before and after events fire around each lookup, and OnGetComponent callbacks can narrow which
 * implementations get built. Dispose releases owned disposable instances newest first and forgets
 * all mappings.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Text;
using JetBrains.Container.Utils;
using log4net;

namespace JetBrains.Container
{
  public class ComponentContainer : IComponentContainer
  {
    /// <summary>
    /// Core-library types (the assembly defining string) are neither walked nor indexed, so lookups
    /// by types such as object or IDisposable find nothing.
    /// </summary>
    private static readonly Assembly MSCORLIB = typeof (string).Assembly;

    private static readonly ILog LOG = LogManagerHelper.GetCurrentClassLogger();

    /// <summary>
    /// IDisposable instances registered with dispose set to true, in registration order.
    /// </summary>
    private readonly ArrayList myDisposables = new ArrayList();
    public event DGetComponent BeforeGetComponent;
    public event DGetComponent AfterGetComponent;

    private readonly ArrayList myOnGetComponent = new ArrayList();
    /// <summary>
    /// Maps an implementation type to all its indexed supertypes, itself included; PublishType also
    /// uses it as the already-published marker.
    /// </summary>
    private readonly OneToManyMap myImplements = new OneToManyMap();
    /// <summary>
    /// Maps a supertype to the implementation types published for it.
    /// </summary>
    private readonly OneToManyMap myComponentImpl = new OneToManyMap();
    /// <summary>
    /// Maps a supertype to the created or registered instances filed under it.
    /// </summary>
    private readonly OneToManyMap myComponentInstances = new OneToManyMap();

    public void AddComponent(Type impl)
    {
      LOG.InfoFormat("Component {0} added", impl.FullName);
      this.PublishType(impl);
    }

    public ArrayList GetComponents(Type component)
    {
      // With exactly one MapTypeAttribute, the lookup goes to its MappedType instead; each call
      // starts with an empty set of types under construction.
      object[] mappedAttrs = component.GetCustomAttributes(typeof (MapTypeAttribute), false);
      if (mappedAttrs.Length == 1)
      {
        component = ((MapTypeAttribute) mappedAttrs[0]).MappedType;
      }
      return LoadTypes(component, new Hashset());
    }

    /// <summary>
    /// calledTypes holds parameter types resolving on the current chain and is cleared in finally,
    /// so siblings may share a type. Trace for A(B) and B(A): building A adds B, building B adds A,
    /// building A again meets B, which throws.
    /// </summary>
    private object GetComponentInternal(Type type, Hashset calledTypes)
    {
      if (calledTypes.Contains(type))
      {
        LOG.ErrorFormat("Circular dependency was detected on type {0}", type.FullName);
        throw new ComponentContainerException("Circular dependency was detected on type " + type.FullName);
      }
      calledTypes.Add(type);
      try
      {
        // An array parameter gets every instance of its element type, possibly none; for example,
        // an IPlugin[] parameter receives all IPlugin instances.
        if (type.IsArray)
        {
          Type elementType = type.GetElementType();
          return LoadTypes(elementType, calledTypes).ToArray(elementType);
        }

        ArrayList types = LoadTypes(type, calledTypes);

        // A non-array parameter needs exactly one instance; zero or several throws.
        switch (types.Count)
        {
          case 1:
            return types[0];
          case 0:
            string message = "No candidates found for interface " + type;
            LOG.Error(message);
            throw new ComponentContainerException(message);
          default:
          {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("Several instances of ");
            stringBuilder.Append(type.FullName);
            stringBuilder.Append(" with types :");

            foreach (object obj in types)
              stringBuilder.AppendFormat("{0}, ", obj.GetType());
            stringBuilder.Append(" was found. Can't make a choise");

            LOG.Error(stringBuilder.ToString());
            throw new ComponentContainerException(stringBuilder.ToString());
          }
        }
      }
      finally
      {
        calledTypes.Remove(type);
      }
    }

    /// <summary>
    /// Fires the before event, builds each chosen implementation that has no instance yet, fires
    /// the after event, then returns the live list from the map. Mutating that list changes
    /// container state. Instances already filed under the type are returned even if the callbacks
    /// filtered them out.
    /// </summary>
    private ArrayList LoadTypes(Type component, Hashset calledTypes)
    {
      if (BeforeGetComponent != null)
        BeforeGetComponent(component);

      // Copied so callbacks receive a list that is not the map's own.
      ArrayList classes = new ArrayList(myComponentImpl.Get(component));
      ICollection filteredClasses = CallOnGetComponent(component, classes);
      foreach (Type type in filteredClasses)
        if (!myComponentInstances.Contains(type))
          LoadType(GetComponentConstructor(type), calledTypes);

      if (AfterGetComponent != null)
        AfterGetComponent(component);

      return myComponentInstances.Get(component);
    }

    public event OnGetComponentDelegate OnGetComponent
    {
      add { myOnGetComponent.Add(value); }
      remove { myOnGetComponent.Remove(value); }
    }

    /// <summary>
    /// Returns the union of all non-null callback results, or every candidate when no callback
    /// returned any type. Example: candidates X and Y, one callback returns [X] and another null,
    /// so only X is built. Returned types need not be among the candidates; any returned type is
    /// constructed.
    /// </summary>
    private ICollection CallOnGetComponent(Type interfaceType, ArrayList implementationTypes)
    {
      Hashset filteredImplTypes = new Hashset();

      foreach (OnGetComponentDelegate callback in myOnGetComponent)
      {
        Type[] types = callback(interfaceType, implementationTypes);
        if (types != null)
          filteredImplTypes.AddRange(types);
      }
      
      return filteredImplTypes.Values.Count > 0 ? filteredImplTypes.Values : implementationTypes;
    }

    /// <summary>
    /// Uses the single public constructor, or, when there is none, the single non-public instance
    /// one; any other count throws.
    /// </summary>
    private static ConstructorInfo GetComponentConstructor(Type type)
    {
      ConstructorInfo[] constructors = type.GetConstructors();
      if (constructors.Length == 0)
        constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic);

      if (constructors.Length != 1)
      {
        LOG.ErrorFormat("Failed to create component {0} no constructors found.", type.FullName);
        throw new ComponentContainerException("Failed to create component " + type.FullName + " no constructors found.");
      }

      return constructors[0];
    }

    /// <summary>
    /// Resolves parameters left to right, so each must be a published type or an array of one. The
    /// new instance is registered as disposable after its dependencies, which places it later in
    /// the disposal list.
    /// </summary>
    private void LoadType(ConstructorInfo constructor, Hashset calledTypes)
    {
      ParameterInfo[] parameterInfos = constructor.GetParameters();
      object[] parameters = new object[parameterInfos.Length];
      for (int i = 0; i < parameterInfos.Length; i++)
        parameters[i] = GetComponentInternal(parameterInfos[i].ParameterType, calledTypes);

      object instance = constructor.Invoke(parameters);
      RegisterComponent(instance);
      LOG.InfoFormat("Instance of type {0} created", instance.GetType().FullName);
    }

    public void RegisterComponent(object instance)
    {
      RegisterComponent(instance, true);
    }

    /// <summary>
    /// Registering the same instance twice files it twice under each type, so GetComponent then
    /// reports more than one implementation.
    /// </summary>
    public void RegisterComponent(object instance, bool dispose)
    {
      LOG.InfoFormat("Component instance of type {0} registered", instance.GetType().FullName);
      if (instance is IDisposable)
        if (dispose) myDisposables.Add(instance);

      this.PublishComponent(instance);
    }

    /// <summary>
    /// Ensures the type's supertypes are indexed, then files the instance under each. This also
    /// marks the type as built, so LoadTypes won't construct it again.
    /// </summary>
    private void PublishComponent(object component)
    {
      Type aClass = component.GetType();
      PublishType(aClass);
      foreach (Type iface in myImplements.Get(aClass))
        myComponentInstances.Put(iface, component);
    }

    /// <summary>
    /// Walks breadth-first over interfaces and base types, running once per published type.
    /// Example: C : B, IFoo with B : IBar visits C, IFoo, IBar, B, then object, whose own
    /// supertypes are not walked; C, IFoo, IBar and B each map to C.
    /// </summary>
    private void PublishType(Type atype)
    {
      if (myImplements.Contains(atype)) return;
      Hashset definedTypes = new Hashset();
      Queue queueList = new Queue();
      queueList.Enqueue(atype);
      definedTypes.Add(atype);
      while (queueList.Count > 0)
      {
        Type c = (Type)queueList.Dequeue();
        foreach (Type type in c.GetInterfaces())
          if (!definedTypes.Contains(type) && !c.Assembly.Equals(MSCORLIB))
          {
            definedTypes.Add(type);
            queueList.Enqueue(type);
          }
        Type baseType = c.BaseType;
        if (baseType != null && !definedTypes.Contains(baseType) && !c.Assembly.Equals(MSCORLIB))
        {
          definedTypes.Add(baseType);
          queueList.Enqueue(baseType);
        }
      }
      foreach (Type type in definedTypes.Values)
        if (type.Assembly.Equals(MSCORLIB))
          continue;
        else
        {
          myComponentImpl.Put(type, atype);
          myImplements.Put(atype, type);
        }
    }

    /// <summary>
    /// Disposes newest first, so a component goes before the dependencies built ahead of it. One
    /// failure is logged and the rest still run, then all maps are cleared.
    /// </summary>
    public void Dispose()
    {
      LOG.Info("ComponentContainer disposed");
      myDisposables.Reverse();
      foreach (IDisposable disposable in myDisposables)
      {
        try
        {
          disposable.Dispose();
        }
        catch (Exception e)
        {
          LOG.Error("Exception while component container disposal", e);
        }  
      }
      myDisposables.Clear();
      myComponentImpl.Clear();
      myComponentInstances.Clear();
      myImplements.Clear();
    }

    /// <summary>
    /// Array types aren't expanded here, so asking for an array type looks up that array type
    /// itself and finds nothing.
    /// </summary>
    public object GetComponent(Type type)
    {
      ArrayList components = GetComponents(type);
      if (components.Count == 1)
        return components[0];

      if (components.Count == 0)
        throw new ComponentContainerException("Component " + type.FullName + " was not found");

      throw new ComponentContainerException("Component " + type.FullName + " has more than one implementation");
    }
  }
}

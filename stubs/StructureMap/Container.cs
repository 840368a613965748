// Part of the StructureMap 2.x stand-in: the container behind ObjectFactory. It builds a concrete
// type through its greediest public constructor, resolving each parameter from the container
// (a parameter that cannot be resolved takes its default value where it has one; a primitive,
// string or interface nobody registered is an error); one build shares
// one instance of each type it needs (2.x's per-request scope); singletons are built once and kept;
// injected objects are handed out as they are; an unregistered concrete class is built on request.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using StructureMap.Attributes;

namespace StructureMap
{
    internal sealed class Container
    {
        internal sealed class Family
        {
            public Type ConcreteType;
            public InstanceScope Scope = InstanceScope.PerRequest;
            public bool HasInstance;
            public object Instance;
        }

        private readonly Dictionary<Type, Family> _families = new Dictionary<Type, Family>();
        private readonly object _lock = new object();

        internal void Configure(Action<ConfigurationExpression> action)
        {
            var expression = new ConfigurationExpression();
            action(expression);
            lock (_lock)
                expression.ApplyTo(this);
        }

        internal Family FamilyFor(Type pluginType)
        {
            Family family;
            if (!_families.TryGetValue(pluginType, out family))
            {
                family = new Family();
                _families[pluginType] = family;
            }
            return family;
        }

        internal void Inject(Type pluginType, object instance)
        {
            lock (_lock)
            {
                Family family = FamilyFor(pluginType);
                family.HasInstance = true;
                family.Instance = instance;
            }
        }

        internal object GetInstance(Type pluginType)
        {
            lock (_lock)
                return Resolve(pluginType, new Dictionary<Type, object>(), new Stack<Type>());
        }

        private object Resolve(Type pluginType, Dictionary<Type, object> session, Stack<Type> building)
        {
            Family family;
            _families.TryGetValue(pluginType, out family);
            if (family != null && family.HasInstance)
                return family.Instance;

            object built;
            if (session.TryGetValue(pluginType, out built))
                return built;

            Type concrete = family != null && family.ConcreteType != null ? family.ConcreteType : pluginType;
            // Failures here and below, including bi-directional dependencies and throwing
            // constructors, surface as InvalidOperationException, where StructureMap itself throws
            // StructureMapException with a numbered code.
            if (concrete.IsAbstract || concrete.IsInterface || !concrete.IsClass || concrete == typeof(string))
                throw new InvalidOperationException("StructureMap Exception Code: 202\nNo Default Instance defined for PluginFamily " + pluginType.FullName);

            if (building.Contains(pluginType))
                throw new InvalidOperationException("StructureMap: bi-directional dependency while building " + pluginType.FullName);
            building.Push(pluginType);
            try
            {
                built = Build(concrete, session, building);
            }
            finally
            {
                building.Pop();
            }

            if (family != null && family.Scope == InstanceScope.Singleton)
            {
                family.HasInstance = true;
                family.Instance = built;
            }
            else
            {
                session[pluginType] = built;
            }
            return built;
        }

        private object Build(Type concrete, Dictionary<Type, object> session, Stack<Type> building)
        {
            ConstructorInfo ctor = concrete.GetConstructors(BindingFlags.Public | BindingFlags.Instance)
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault();
            if (ctor == null)
                throw new InvalidOperationException("StructureMap: " + concrete.FullName + " has no public constructor");
            ParameterInfo[] parameters = ctor.GetParameters();
            var args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                ParameterInfo p = parameters[i];
                if (p.HasDefaultValue && !CanResolve(p.ParameterType))
                    args[i] = p.DefaultValue;
                else
                    args[i] = Resolve(p.ParameterType, session, building);
            }
            try
            {
                return ctor.Invoke(args);
            }
            catch (TargetInvocationException e)
            {
                throw new InvalidOperationException("StructureMap: the constructor of " + concrete.FullName + " threw: " + e.InnerException.Message, e.InnerException);
            }
        }

        private bool CanResolve(Type type)
        {
            Family family;
            if (_families.TryGetValue(type, out family) && (family.HasInstance || family.ConcreteType != null))
                return true;
            return type.IsClass && !type.IsAbstract && type != typeof(string) && type != typeof(object);
        }
    }
}

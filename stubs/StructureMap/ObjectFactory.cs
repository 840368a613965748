// Stand-in for StructureMap 2.x's ObjectFactory: the static entry point of one process-wide
// container. The program's start-up registers through Initialize (adding registries such as
// Flow.Designer.DesignerRegistry) and Inject; the rest of the program calls GetInstance.
using System;

namespace StructureMap
{
    public static class ObjectFactory
    {
        private static Container _container = new Container();

        /// <summary>Starts over with an empty container and applies the given registrations.</summary>
        public static void Initialize(Action<ConfigurationExpression> action)
        {
            var container = new Container();
            container.Configure(action);
            _container = container;
        }

        /// <summary>Makes this existing object the instance handed out for T (a singleton).</summary>
        public static void Inject<T>(T instance)
        {
            _container.Inject(typeof(T), instance);
        }

        public static T GetInstance<T>()
        {
            return (T)_container.GetInstance(typeof(T));
        }

        public static object GetInstance(Type pluginType)
        {
            return _container.GetInstance(pluginType);
        }
    }
}

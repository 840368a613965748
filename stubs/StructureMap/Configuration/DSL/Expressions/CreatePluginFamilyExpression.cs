// Stand-in for StructureMap 2.x's CreatePluginFamilyExpression<T> (what Registry.ForRequestedType<T>()
// returns): sets the concrete type built for T and its cache scope.
using StructureMap.Attributes;

namespace StructureMap.Configuration.DSL.Expressions
{
    /// <summary>
    /// Each call queues an action on the registry, run later on the container, that sets T's
    /// concrete type or cache scope.
    /// </summary>
    public class CreatePluginFamilyExpression<T>
    {
        private readonly Registry _registry;

        internal CreatePluginFamilyExpression(Registry registry)
        {
            _registry = registry;
        }

        public CreatePluginFamilyExpression<T> TheDefaultIsConcreteType<U>() where U : T
        {
            _registry.Add(c =>
            {
                var family = c.FamilyFor(typeof(T));
                family.ConcreteType = typeof(U);
                family.HasInstance = false;
                family.Instance = null;
            });
            return this;
        }

        public CreatePluginFamilyExpression<T> CacheBy(InstanceScope scope)
        {
            _registry.Add(c => c.FamilyFor(typeof(T)).Scope = scope);
            return this;
        }
    }
}

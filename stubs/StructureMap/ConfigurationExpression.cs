// Stand-in for StructureMap 2.x's ConfigurationExpression (the argument of ObjectFactory.Initialize):
// a registry of its own that can also take in other registries.
namespace StructureMap
{
    public class ConfigurationExpression : Configuration.DSL.Registry
    {
        internal ConfigurationExpression()
        {
        }

        public void AddRegistry<T>() where T : Configuration.DSL.Registry, new()
        {
            Include(new T());
        }
    }
}

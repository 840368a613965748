// Stand-in for StructureMap 2.x's Attributes.InstanceScope: how long a built instance is kept.
namespace StructureMap.Attributes
{
    public enum InstanceScope
    {
        /// <summary>A new instance for each GetInstance (shared within that one build).</summary>
        PerRequest,
        /// <summary>One instance for the life of the container.</summary>
        Singleton
    }
}

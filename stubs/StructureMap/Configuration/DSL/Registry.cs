// Stand-in for StructureMap 2.x's Configuration.DSL.Registry: the base of the program's registries
// (Flow.Designer.DesignerRegistry). Its registrations are collected and applied when the registry
// is added to the container (ConfigurationExpression.AddRegistry).
using System;
using System.Collections.Generic;
using StructureMap.Configuration.DSL.Expressions;

namespace StructureMap.Configuration.DSL
{
    public class Registry
    {
        private readonly List<Action<Container>> _actions = new List<Action<Container>>();

        public CreatePluginFamilyExpression<T> ForRequestedType<T>()
        {
            return new CreatePluginFamilyExpression<T>(this);
        }

        internal void Add(Action<Container> action)
        {
            _actions.Add(action);
        }

        internal void Include(Registry other)
        {
            _actions.Add(other.ApplyTo);
        }

        internal void ApplyTo(Container container)
        {
            foreach (var action in _actions)
                action(container);
        }
    }
}

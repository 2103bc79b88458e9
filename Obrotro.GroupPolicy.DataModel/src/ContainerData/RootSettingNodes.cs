using System.Collections.Generic;
using Obrotro.GroupPolicy.Filters;
using Unity;

namespace Obrotro.GroupPolicy.DataModel.ContainerData
{
    /// <summary>
    /// The setting trees the schemas describe, one per phase; each filter set's settings
    /// (SettingNode.RootSettingNode) start as a copy of the tree of its scope's phase.
    /// </summary>
    internal class RootSettingNodes
    {
        private readonly IUnityContainer _container;
        private readonly Dictionary<Phase, SettingNode> _nodes = new Dictionary<Phase, SettingNode>();

        internal RootSettingNodes(IUnityContainer container)
        {
            _container = container;
        }

        /// <summary>
        /// The tree of the phase; a phase no schema has filled gives an empty tree.
        /// </summary>
        public SettingNode this[Phase phase]
        {
            get
            {
                SettingNode node;
                lock (_nodes)
                {
                    if (!_nodes.TryGetValue(phase, out node))
                    {
                        node = _container.Resolve<SettingNode>();
                        _nodes[phase] = node;
                    }
                }
                return node;
            }
        }

        public IEnumerable<SettingNode> Values
        {
            get { return _nodes.Values; }
        }
    }
}

// Stand-in for the host's configuration tree (Soneta.Config): named nodes with typed attributes,
// kept per session in memory. Written from how the add-on uses it.
using System;
using System.Collections.Generic;
using System.Linq;
using Soneta.Business;
using Soneta.Types;

namespace Soneta.Config
{
    public enum CfgNodeType
    {
        Node,
        Leaf
    }

    public enum AttributeType
    {
        _int,
        _string,
        _bool,
        _decimal,
        _double
    }

    public class CfgManager
    {
        public CfgManager(Session session) => this.Root = session.ConfigRoot;

        public CfgNode Root { get; }
    }

    public class CfgNode
    {
        private readonly List<CfgNode> nodes = new List<CfgNode>();
        private readonly List<CfgAttribute> attributes = new List<CfgAttribute>();

        internal CfgNode(Session session, string name, CfgNodeType type)
        {
            this.Session = session;
            this.Name = name;
            this.Type = type;
        }

        public Session Session { get; }

        public string Name { get; }

        public CfgNodeType Type { get; }

        /// <summary>The node's own value (a dated node keeps the value valid from its date).</summary>
        public object Attribute { get; set; }

        public CfgNode FindSubNode(string name, bool flag) => this.nodes.FirstOrDefault(n => n.Name == name);

        /// <summary>Of the sub-nodes named by dates (yyyy-MM-dd), the one valid on the date.</summary>
        public CfgNode FindSubNode(Date date, bool flag) => this.nodes
            .Select(n => (node: n, ok: DateTime.TryParse(n.Name, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d), date: d))
            .Where(x => x.ok && new Date(x.date.Year, x.date.Month, x.date.Day) <= date)
            .OrderBy(x => x.date).Select(x => x.node).LastOrDefault();

        public CfgNode AddNode(string name, CfgNodeType type)
        {
            var node = new CfgNode(this.Session, name, type);
            this.nodes.Add(node);
            return node;
        }

        public CfgAttribute FindAttribute(string name, bool flag) => this.attributes.FirstOrDefault(a => a.Name == name);

        public CfgAttribute AddAttribute(string name, AttributeType type, object value)
        {
            var attribute = new CfgAttribute(name, type) { Value = value };
            this.attributes.Add(attribute);
            return attribute;
        }
    }

    public class CfgAttribute
    {
        internal CfgAttribute(string name, AttributeType type)
        {
            this.Name = name;
            this.Type = type;
        }

        public string Name { get; }

        public AttributeType Type { get; }

        public object Value { get; set; }
    }

    /// <summary>A typed configuration section backed by a node of the tree.</summary>
    public class CfgNodeProxy
    {
        public CfgNodeProxy(CfgNode node) => this.Node = node;

        public CfgNode Node { get; }
    }
}

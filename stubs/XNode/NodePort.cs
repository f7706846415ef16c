// Stand-in for xNode's NodePort: one input or output of a node and its connections to ports of
// other nodes. An Override port holds one connection, a new one replacing it.
using System.Collections.Generic;
using System.Linq;

namespace XNode
{
    public class NodePort
    {
        public enum IO { Input, Output }

        readonly List<NodePort> connections = new List<NodePort>();

        public string fieldName { get; }
        public IO direction { get; }
        public Node.ConnectionType connectionType { get; }
        public Node node { get; }

        public NodePort(string fieldName, IO direction, Node.ConnectionType connectionType, Node node)
        {
            this.fieldName = fieldName;
            this.direction = direction;
            this.connectionType = connectionType;
            this.node = node;
        }

        public bool IsOutput => direction == IO.Output;
        public bool IsConnected => connections.Count > 0;

        /// <summary>The first connected port, null when none.</summary>
        public NodePort Connection => connections.FirstOrDefault();

        public int ConnectionCount => connections.Count;

        public NodePort GetConnection(int i) => connections[i];

        public List<NodePort> GetConnections() => new List<NodePort>(connections);

        /// <summary>Connects this port to port (an output to an input), then tells both nodes.</summary>
        public void Connect(NodePort port)
        {
            if (port == null || port == this || port.direction == direction || connections.Contains(port)) return;
            if (port.connectionType == Node.ConnectionType.Override) port.ClearConnections();
            if (connectionType == Node.ConnectionType.Override) ClearConnections();
            Link(port);
            node.OnCreateConnection(this, port);
            port.node.OnCreateConnection(this, port);
        }

        public void ClearConnections()
        {
            foreach (NodePort port in connections) port.connections.Remove(this);
            connections.Clear();
        }

        internal void Link(NodePort port)
        {
            if (!connections.Contains(port)) connections.Add(port);
            if (!port.connections.Contains(this)) port.connections.Add(this);
        }

        /// <summary>The value of the output connected to this input (its node's GetValue), null when none.</summary>
        public object GetInputValue() => Connection?.GetOutputValue();

        public T GetInputValue<T>() => GetInputValue() is T value ? value : default;

        public T[] GetInputValues<T>() => connections.Select(port => port.GetOutputValue() is T value ? value : default).ToArray();

        public object GetOutputValue() => IsOutput ? node.GetValue(this) : null;
    }
}

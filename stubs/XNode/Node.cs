// Stand-in for xNode's Node: a graph's node, a ScriptableObject whose fields marked [Input] or
// [Output] are its ports (made from those fields on first use). GetInputValue reads the value of
// the output connected to an input port (its node's GetValue), else the given fallback.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace XNode
{
    public abstract class Node : ScriptableObject
    {
        public enum ShowBackingValue { Never, Unconnected }
        public enum ConnectionType { Multiple, Override }
        public enum TypeConstraint { None, Strict }

        public NodeGraph graph;
        /// <summary>Where the node stands in the graph's editor.</summary>
        public Vector2 position;

        [NonSerialized] Dictionary<string, NodePort> ports;

        /// <summary>The node's ports by field name, made from its [Input] and [Output] fields.</summary>
        public IEnumerable<NodePort> Ports => PortTable.Values;

        Dictionary<string, NodePort> PortTable
        {
            get
            {
                if (ports == null)
                {
                    ports = new Dictionary<string, NodePort>();
                    foreach (FieldInfo info in GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        if (info.GetCustomAttribute<InputAttribute>() is InputAttribute input)
                        {
                            ports[info.Name] = new NodePort(info.Name, NodePort.IO.Input, input.connectionType, this);
                        }
                        else if (info.GetCustomAttribute<OutputAttribute>() is OutputAttribute output)
                        {
                            ports[info.Name] = new NodePort(info.Name, NodePort.IO.Output, output.connectionType, this);
                        }
                    }
                }
                return ports;
            }
        }

        public NodePort GetPort(string fieldName) => PortTable.TryGetValue(fieldName, out NodePort port) ? port : null;

        public NodePort GetOutputPort(string fieldName)
        {
            NodePort port = GetPort(fieldName);
            return port != null && port.IsOutput ? port : null;
        }

        public T GetInputValue<T>(string fieldName, T fallback = default)
        {
            NodePort port = GetPort(fieldName);
            return port != null && port.IsConnected ? port.GetInputValue<T>() : fallback;
        }

        public T[] GetInputValues<T>(string fieldName, params T[] fallback)
        {
            NodePort port = GetPort(fieldName);
            return port != null && port.IsConnected ? port.GetInputValues<T>() : fallback;
        }

        /// <summary>The value of one of the node's outputs, asked for by the inputs connected to it.</summary>
        public virtual object GetValue(NodePort port)
        {
            Debug.LogWarning("No GetValue(NodePort port) override defined for " + GetType());
            return null;
        }

        /// <summary>Called on both nodes when a connection is made, from an output to an input.</summary>
        public virtual void OnCreateConnection(NodePort from, NodePort to)
        {
        }

        [AttributeUsage(AttributeTargets.Field)]
        public class InputAttribute : Attribute
        {
            public ShowBackingValue backingValue;
            public ConnectionType connectionType;
            public TypeConstraint typeConstraint;

            public InputAttribute(ShowBackingValue backingValue = ShowBackingValue.Unconnected, ConnectionType connectionType = ConnectionType.Multiple, TypeConstraint typeConstraint = TypeConstraint.None)
            {
                this.backingValue = backingValue;
                this.connectionType = connectionType;
                this.typeConstraint = typeConstraint;
            }
        }

        [AttributeUsage(AttributeTargets.Field)]
        public class OutputAttribute : Attribute
        {
            public ShowBackingValue backingValue;
            public ConnectionType connectionType;

            public OutputAttribute(ShowBackingValue backingValue = ShowBackingValue.Never, ConnectionType connectionType = ConnectionType.Multiple)
            {
                this.backingValue = backingValue;
                this.connectionType = connectionType;
            }
        }

        [AttributeUsage(AttributeTargets.Class)]
        public class CreateNodeMenuAttribute : Attribute
        {
            public string menuName;
            public int order;

            public CreateNodeMenuAttribute(string menuName, int order = 0)
            {
                this.menuName = menuName;
                this.order = order;
            }
        }

        /// <summary>A graph holds at most one node of the marked type.</summary>
        [AttributeUsage(AttributeTargets.Class)]
        public class DisallowMultipleNodesAttribute : Attribute
        {
        }

        [AttributeUsage(AttributeTargets.Class)]
        public class NodeTintAttribute : Attribute
        {
            public string hex;

            public NodeTintAttribute(string hex)
            {
                this.hex = hex;
            }
        }

        [AttributeUsage(AttributeTargets.Class)]
        public class NodeWidthAttribute : Attribute
        {
            public int width;

            public NodeWidthAttribute(int width)
            {
                this.width = width;
            }
        }
    }
}

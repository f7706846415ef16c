// Stand-in for xNode's NodeGraph: a ScriptableObject holding nodes. AddNode makes a node of the
// graph; Copy makes a runtime copy of the graph, its nodes and their connections.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace XNode
{
    public abstract class NodeGraph : ScriptableObject
    {
        public List<Node> nodes = new List<Node>();

        public virtual Node AddNode(Type type)
        {
            Node node = (Node)CreateInstance(type);
            node.graph = this;
            nodes.Add(node);
            return node;
        }

        public virtual NodeGraph Copy()
        {
            NodeGraph graph = Instantiate(this);
            for (int i = 0; i < nodes.Count; i++)
            {
                graph.nodes[i] = Instantiate(nodes[i]);
                graph.nodes[i].name = nodes[i].name;
                graph.nodes[i].graph = graph;
            }
            for (int i = 0; i < nodes.Count; i++)
            {
                foreach (NodePort port in nodes[i].Ports)
                {
                    foreach (NodePort other in port.GetConnections())
                    {
                        graph.nodes[i].GetPort(port.fieldName).Link(graph.nodes[nodes.IndexOf(other.node)].GetPort(other.fieldName));
                    }
                }
            }
            return graph;
        }
    }
}

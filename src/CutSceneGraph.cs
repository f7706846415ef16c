/*
 * Graph asset for one cutscene. It looks up cutscene nodes by instance guid, and it treats the
 * first cutscene node in the node list as the entry point, caching it after the first lookup.
 */
using UnityEngine;
using XNode;

[CreateAssetMenu(fileName = "New Cut Scene Conversation Event", menuName = "컷씬 대화 이벤트")]
public class CutSceneGraph : NodeGraph
{
    /// <summary>
    /// The field is private and unmarked, so Unity does not serialize it; it is rebuilt lazily by
    /// GetCutSceneBeginNode.
    /// </summary>
    private CutSceneNode rootNode;

    public CutSceneNode GetNodeByGuid(string guid)
    {
        foreach (var node in nodes)
        {
            CutSceneNode cutsceneNode = node as CutSceneNode;
            // Getter nodes that are not CutSceneNode are skipped, and the first guid match wins.
            if (cutsceneNode != null && cutsceneNode.instanceGuid == guid)
            {
                return cutsceneNode;
            }
        }

        return null;
    }

    public CutSceneNode GetCutSceneBeginNode()
    {
        // Because of Unity's null check, a destroyed cached node triggers a new search. The begin
        // node depends only on list order, not on connections.
        if (!rootNode)
        {
            for (int i = 0; i < nodes.Count; i++)
            {
                CutSceneNode node = nodes[i] as CutSceneNode;

                if (node != null)
                {
                    rootNode = node;
                    break;
                }
            }
        }

        return rootNode;
    }
}

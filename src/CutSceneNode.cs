/*
 * Base type for graph nodes that form a cutscene sequence. DoMicroEvent is the step's coroutine
 * and by default lasts one frame; MoveNext returns the next step or null. The skip, stop and
 * update hooks do nothing unless overridden.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using XNode;

public abstract class CutSceneNode : Node
{
    public string instanceGuid = "";

    public virtual IEnumerator DoMicroEvent()
    {
        yield return null;
    }

    public virtual void ForceStopMicroEvent()
    {
    }

    public abstract CutSceneNode MoveNext();

    public virtual void RequestSkip()
    {
    }

    public virtual void UpdateEvent(float deltaTime)
    {
    }

    /// <summary>
    /// Steps publish no port values; only the getter nodes return data.
    /// </summary>
    public override object GetValue(NodePort port)
    {
        return null;
    }
}

/// <summary>
/// This marker type is used only for flow ports and carries no data.
/// </summary>
[System.Serializable]
public class CutSceneEmpty
{
}

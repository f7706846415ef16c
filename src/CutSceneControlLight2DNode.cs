/*
 * Applies selected property changes to a 2D light supplied through the targetLight input, then
 * passes control on after one frame. Each value field is paired with a change flag, and only
 * flagged values are written, so unflagged properties keep whatever the light already has.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using XNode;

[CreateNodeMenu("컷씬 라이트/컷씬 Light2D 제어", 1000)]
public class CutSceneControlLight2DNode : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Strict)]
    public Light2D targetLight;

    [Input(typeConstraint = TypeConstraint.Strict)]
    public CutSceneEmpty from;

    [Output(connectionType = ConnectionType.Override)]
    public CutSceneEmpty to;

    [Header("Light Properties")]
    public bool changeEnabled = false;
    /// <summary>
    /// Written to the light's enabled flag only when changeEnabled is set.
    /// </summary>
    public bool enabled = true;

    public bool changeIntensity = false;
    /// <summary>
    /// The Range attributes limit inspector editing only; the value is written as is.
    /// </summary>
    [Range(0f, 5f)]
    public float intensity = 1f;

    public bool changeColor = false;
    public Color color = Color.white;

    public bool changeRange = false;
    /// <summary>
    /// Written to pointLightOuterRadius; innerRadius below goes to pointLightInnerRadius.
    /// </summary>
    [Range(0f, 20f)]
    public float range = 5f;

    public bool changeFalloffIntensity = false;
    [Range(0f, 1f)]
    public float falloffIntensity = 0.5f;

    public bool changeInnerRadius = false;
    [Range(0f, 10f)]
    public float innerRadius = 0f;

    public override IEnumerator DoMicroEvent()
    {
        Light2D light = GetInputValue<Light2D>("targetLight", null);
        if (light == null)
        {
            Debug.LogWarning("Target Light2D is null in CutSceneControlLight2DNode");
            // With no connected light nothing is changed and the step ends without waiting a
            // frame.
            yield break;
        }

        if (changeEnabled)
        {
            light.enabled = enabled;
        }

        if (changeIntensity)
        {
            light.intensity = intensity;
        }

        if (changeColor)
        {
            light.color = color;
        }

        if (changeRange)
        {
            light.pointLightOuterRadius = range;
        }

        if (changeFalloffIntensity)
        {
            light.falloffIntensity = falloffIntensity;
        }

        if (changeInnerRadius)
        {
            light.pointLightInnerRadius = innerRadius;
        }

        yield return null;
    }

    public override CutSceneNode MoveNext()
    {
        NodePort port = GetOutputPort("to").Connection;
        if (port != null)
        {
            return port.node as CutSceneNode;
        }

        return null;
    }
}

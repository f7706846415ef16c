using UnityEngine;

/// <summary>
/// The drawn part of a unit (its rendering metadata), with the centre used for aiming and the
/// shadow's switches.
/// </summary>
public class TopdownActor : TopdownActorRenderingMetadata
{
    public Vector3 Position_Center => transform.position + new Vector3(0f, CenterYPos);

    /// <summary>The body is drawn at the unit's height above its ground position.</summary>
    private void LateUpdate()
    {
        if (bodyWrapper)
        {
            bodyWrapper.localPosition = new Vector3(0f, YPos, 0f);
        }
    }

    public void DestoryShadow()
    {
        if (Shadow)
        {
            Destroy(Shadow.gameObject);
            Shadow = null;
        }
    }
}

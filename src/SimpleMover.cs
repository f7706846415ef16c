using UnityEngine;

/// <summary>
/// Moves its object at moveSpeed units a second toward moveAngle (degrees, counter-clockwise from
/// +x): the drift of a puff of an effect.
/// </summary>
public class SimpleMover : MonoBehaviour
{
    public float moveAngle;
    public float moveSpeed;

    private void Update()
    {
        transform.position += BratavexUtility.GetVector3FromAngle(moveAngle) * moveSpeed * Time.deltaTime;
    }
}

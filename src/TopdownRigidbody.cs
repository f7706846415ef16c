using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Top-down body of a unit: its ground position is the transform's, and YPosition is its height
/// above the ground. From Initialize to Destroy the enabled bodies are listed, for
/// TopdownSpatialHash.
/// </summary>
public class TopdownRigidbody : MonoBehaviour
{
    private static List<TopdownRigidbody> enabledBodies;

    /// <summary>The enabled bodies, null outside Initialize..Destroy.</summary>
    public static IReadOnlyList<TopdownRigidbody> EnabledBodies => enabledBodies;

    public float YPosition { get; set; }

    public bool IsGrounded => YPosition <= 0f;

    public static void Initialize()
    {
        enabledBodies = new List<TopdownRigidbody>();
    }

    public static void Destroy()
    {
        enabledBodies = null;
    }

    private void OnEnable()
    {
        enabledBodies?.Add(this);
    }

    private void OnDisable()
    {
        enabledBodies?.Remove(this);
    }
}

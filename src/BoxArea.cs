using UnityEngine;

/// <summary>
/// A rectangular area placed on a weapon or prop in the editor (the reach a sub weapon covers).
/// </summary>
public class BoxArea : MonoBehaviour
{
}

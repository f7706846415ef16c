using UnityEngine;

/// <summary>The crosshair each peer shows on the Library Guard's laser target while the laser aims.</summary>
public class LibraryGuardCrosshair : MonoBehaviour
{
}

/*
 * Declares an empty component class with no fields or behaviour of its own.
 */
using UnityEngine;

public class PortalToGrasstown : MonoBehaviour
{
}

/*
 * Declares an interactable type that adds nothing to its base class.
 */
using UnityEngine;
using Mirror;

public class MarkLocationOfArea : Interactable
{ 
}

/*
 * Adds no behaviour of its own; it runs UnitAI_NewBasic unchanged.
 */
using UnityEngine;

public class UnitAI_Scarecrow : UnitAI_NewBasic
{
}

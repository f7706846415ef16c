/*
 * Declares a charm that adds no members beyond Charm_Basic.
 */
using UnityEngine;

public class Charm_NotUseBoltMagicAmmo : Charm_Basic
{
}

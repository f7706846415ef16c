/*
 * This charm adds no behaviour beyond its Charm_Basic base.
 */
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Serialization;

public class Charm_ShieldBash : Charm_Basic
{
}

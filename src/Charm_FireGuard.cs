/*
 * A basic charm that adds nothing beyond its base class except reporting Weaved as true.
 */
using Mirror;
using UnityEngine;

public class Charm_FireGuard : Charm_Basic
{
	public override bool Weaved()
	{
		return true;
	}
}

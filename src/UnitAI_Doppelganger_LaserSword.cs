/*
 * Empty component: its Start and Update hooks do nothing.
 */
using UnityEngine;

public class UnitAI_Doppelganger_LaserSword : MonoBehaviour
{
	private void Start()
	{
	}

	private void Update()
	{
	}
}

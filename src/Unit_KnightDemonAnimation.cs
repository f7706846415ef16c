/*
 * Passes animation events from the knight's weapon animator object to the same-named methods on
 * knightDemon.
 */
using UnityEngine;

public class Unit_KnightDemonAnimation : MonoBehaviour
{
	public Unit_KnightDemon knightDemon;

	public void EndAtkAni()
	{
		knightDemon.EndAtkAni();
	}

	public void FireAni(int idx)
	{
		knightDemon.FireAni(idx);
	}

	public void CreateWarningAni(int idx)
	{
		knightDemon.CreateWarningAni(idx);
	}

	public void AllowReAimAni()
	{
		knightDemon.AllowReAimAni();
	}
}

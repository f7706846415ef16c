/*
 * Declares an area prop type that adds no members of its own.
 */
using FMODUnity;
using Mirror;
using UnityEngine;
using UnityEngine.Pool;

public class JailRewardBox : AreaProp
{
}

using FMODUnity;
using Mirror;
using UnityEngine;

/// <summary>
/// The part of a bullet prefab that shows its end on the clients: CreateDestroyVisualOnClient
/// spawns the destroy effect where the bullet ended, lifted to its height and turned to its angle
/// (see-through for multiplayer when asked: the local player's own effect or a party member's),
/// and plays the destroy sound.
/// </summary>
public class BulletDestroyModule : MonoBehaviour
{
    public GameObject destroyFxPrefab;
    public EventReference destroySoundEvent;

    public void CreateDestroyVisualOnClient(uint ownerNetId, bool canBeTransparentOnMultiplayer, Vector3 position, float height, float angle)
    {
        if (destroyFxPrefab)
        {
            SpriteFx fx = SpriteFx.Pool.Spawn(destroyFxPrefab, position);
            fx.SetBodyYPos(height);
            fx.SetRotation(new Vector3(0f, 0f, angle));
            if (canBeTransparentOnMultiplayer && NetworkClient.localPlayer)
            {
                fx.SetTransparentOnMultiplayer(true, NetworkClient.localPlayer.netId != ownerNetId ? 0 : 1);
            }
        }
        if (!destroySoundEvent.IsNull)
        {
            RuntimeManager.PlayOneShot(destroySoundEvent, position);
        }
    }
}

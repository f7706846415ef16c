/*
 * Shows a set of wing objects over the player on the client while the effect is enabled. Start
 * creates one object per prefab, parked far off-screen. Update_Client snaps the wings to the
 * avatar when the attached avatar changes, and on other frames eases them toward a point above it.
 * Charm level decides how many wings are active. Teleports snap the wings so they do not glide
 * across the map.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

public class Charm_SwordOfLight : Charm_StatusInstance
{
    [Header("SwordOfLight")]
    public List<GameObject> wingsPrefabs = new List<GameObject>();

    public float localPosition = 0.375f;

    List<GameObject> wingsObjects = new List<GameObject>();
    List<Transform> wingsObjectBodys = new List<Transform>();
    List<Vector3> targetPoss = new List<Vector3>();

    UnitAvatar attached;

    void Start()
    {
        foreach (var item in wingsPrefabs)
        {
            // These objects have no parent, which is why OnDestroy destroys them directly.
            GameObject created = Instantiate(item, new Vector3(-999,0), Quaternion.identity);
            wingsObjects.Add(created);
            targetPoss.Add(Vector3.zero);
            // The first child is the body that gets the actor's height offset each frame; every
            // prefab needs at least one child.
            wingsObjectBodys.Add(created.transform.GetChild(0));
        }
    }

    void OnDestroy()
    {
        foreach (var item in wingsObjects)
        {
            Destroy(item);
        }

        wingsObjects.Clear();
        wingsObjectBodys.Clear();
        targetPoss.Clear();
    }

    protected override void OnConnected(int instanceID)
	{
		base.OnConnected(instanceID);

        NetworkAvatar.OnSetPositionClientside += HandleTeleport;
	}

	protected override void OnDisconnected()
	{
		base.OnDisconnected();

        NetworkAvatar.OnSetPositionClientside -= HandleTeleport;
    }

	void HandleTeleport(Vector3 position, bool teleport)
	{
		if(teleport)
		{
            if(wingsObjects.Count > 0)
			if(attached)
			{
                for (int i = 0; i < wingsObjects.Count; i++)
                {
                    // Snaps each wing and its target together, stacking later wings 0.0625 higher,
                    // so easing has no distance left to cover after the jump.
                    wingsObjects[i].transform.position = targetPoss[i] = position + Vector3.up * localPosition + Vector3.up * 0.0625f * i;
                }
            }
		}
	}

	protected override void Update_Client()
	{
		base.Update_Client();
        UnitAvatar current = NetworkAvatar;

        if (!IsEffectEnabled)
        {
            current = null;
        }

        // Reacts only when the avatar changes or the effect turns on or off, and then snaps or
        // parks every wing.
        if (attached != current)
        {
            attached = current;

            for (int i = 0; i < wingsObjects.Count; i++)
            {
                if (attached)
                {
                    wingsObjects[i].transform.position = targetPoss[i] = attached.transform.position + Vector3.up * localPosition + Vector3.up * 0.0625f * i;
                    // Maps the level index onto the wing list. For example, with 3 wings, maxLevel
                    // 4 and index 2, the result is round(2 × 0.5) = 1, so wings 0 and 1 are
                    // active.
                    int level = Mathf.RoundToInt((wingsObjects.Count - 1) * (CurrentLevelToIdx() / (float)maxLevel));
                    wingsObjects[i].SetActive(i <= level);
                }
                else
                {
                    wingsObjects[i].transform.position = new Vector3(-999, 0);
                    wingsObjects[i].SetActive(false);
                }
            }
        }

        for (int i = 0; i < wingsObjects.Count; i++)
        {
            if (wingsObjects[i] && attached)
            {
                targetPoss[i] = attached.transform.position + Vector3.up * localPosition + Vector3.up * 0.0625f * i;

                Vector3 delta = targetPoss[i] - wingsObjects[i].transform.position;
                // Moves a fraction of the remaining distance each frame (18 × deltaTime), so the
                // wings trail the player and then settle.
                wingsObjects[i].transform.position += delta * Mathf.Min(18 * Time.deltaTime, 1f);
                // Raises the body by the actor's YPos, so the wings follow height separately from
                // ground position.
                wingsObjectBodys[i].localPosition = new Vector3(0, attached.TopdownActor.YPos);
            }
        }
    }

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);

        for (int i = 0; i < wingsObjects.Count; i++)
        {
            int level = Mathf.RoundToInt((wingsObjects.Count - 1) * (LevelToIdx(newLevel) / (float)maxLevel));
            wingsObjects[i].SetActive(i <= level);
        }
    }
}

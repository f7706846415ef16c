/*
 * Raises the avatar's move speed multiplier by a per-level fraction while the charm is active,
 * with optional side effects chosen by its fields. Enabling can block dashing, running and fast
 * movement, show a system message, play a sound, show an emoji and spawn a networked water bucket.
 * Disabling undoes the movement blocks, destroys the bucket and removes the speed bonus. A level
 * change swaps the old fraction for the new one.
 */
using System;
using FMODUnity;
using Mirror;
using UnityEngine;

public class Charm_IncreaseMoveSpeed : Charm_Basic
{
	public StudioEventEmitter enableSound;

	public LocalizedString enableString = new LocalizedString("");

	public bool createEmoji;

	/// <summary>
	/// These are fractions added to the multiplier. The tooltip shows them times 100, so 0.05
	/// appears as "+5".
	/// </summary>
	public float[] moveSpeedByLevel = new float[4] { 0.05f, 0.1f, 0.15f, 0.2f };

	public bool restrictRun;

	public bool restrictFastMove;

	public GameObject bucketPrefab;

	private WaterBucket bucketObject;

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		string value = string.Empty;
		if (!showAllLevel)
		{
			value = (moveSpeedByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp) * 100f).ToString("+0.#;-#.#");
		}
		else
		{
			value = (moveSpeedByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp) * 100f).ToString("+0.#;-#.#");
			value += "→";
			value += (moveSpeedByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp) * 100f).ToString();
		}
		return new Loc.KeywordValue[1]
		{
			new Loc.KeywordValue("MOVE_SPEED", value, GetPositiveColor(virtualLevelOffset))
		};
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		if (restrictRun)
		{
			NetworkAvatar.CanDash.SetValue(false);
			// CanRun is adjusted as a count: this decrement is paired with the increment in
			// OnDisabledEffect.
			NetworkAvatar.NetworkCanRun -= 1;
			Debug.Log((object)("Avatar.CanRun" + NetworkAvatar.CanRun.IsTrue()));
		}
		if (restrictFastMove && NetworkAvatar is PlayerAvatar playerAvatar)
		{
			playerAvatar.CanFastMove.SetValue(false);
		}
		// The bonus is added to the existing multiplier rather than overwriting it. For example, a
		// multiplier of 1 becomes 1.1 at index 1.
		NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier + moveSpeedByLevel[CurrentLevelToIdx()];
		// The message opens only for player avatars, and only when a key has been set.
		if (NetworkAvatar is PlayerAvatar && enableString.key != "")
		{
			UIManager.Instance.GetElement<UI_SystemMessage>().Open(enableString.ToString(), 2.5f, false);
		}
		if (createEmoji)
		{
			NetworkAvatar.CreateEmoji(UnitAvatar.EEmoji.ComicSweat);
		}
		if ((bool)enableSound)
		{
			enableSound.Play();
		}
		// Like the message, the bucket is limited to player avatars, and it is only created when a
		// prefab is assigned.
		if ((bool)bucketPrefab && NetworkAvatar is PlayerAvatar)
		{
			GameObject bucketInstance = UnityEngine.Object.Instantiate(bucketPrefab, NetworkAvatar.transform.position, Quaternion.identity);
			bucketObject = bucketInstance.GetComponent<WaterBucket>();
			bucketObject.SetOwner(NetworkAvatar);
			NetworkServer.Spawn(bucketInstance);
		}
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		if (restrictRun)
		{
			NetworkAvatar.CanDash.SetValue(true);
			NetworkAvatar.NetworkCanRun += 1;
			Debug.Log((object)("Avatar.CanRun" + NetworkAvatar.CanRun.IsTrue()));
		}
		if (restrictFastMove && NetworkAvatar is PlayerAvatar playerAvatar)
		{
			playerAvatar.CanFastMove.SetValue(true);
		}
		if ((bool)bucketObject)
		{
			NetworkServer.Destroy(bucketObject.gameObject);
			bucketObject = null;
		}
		// Removes the fraction for whatever level is current when the charm is disabled.
		NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier - moveSpeedByLevel[CurrentLevelToIdx()];
	}

	protected override void OnUpdatedLevel(int oldLevel, int newLevel)
	{
		base.OnUpdatedLevel(oldLevel, newLevel);
		// The old fraction is subtracted, then the new one added. For example, going from index 0
		// to index 2 takes a multiplier of 1.05 to 1.15.
		NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier - moveSpeedByLevel[LevelToIdx(oldLevel)];
		NetworkAvatar.NetworkmoveSpeedMultiplier = NetworkAvatar.moveSpeedMultiplier + moveSpeedByLevel[LevelToIdx(newLevel)];
	}
}

/*
 * Replaces the avatar's default dash and move effects with custom prefabs while enabled, and on
 * each server-side dash spawns the directional dash effect that matches the dash angle. Disabling
 * turns the default dash effect back on and clears both custom effects.
 */
using UnityEngine;

public class Charm_FlameDash : Charm_Basic
{
	public float[] radiusByLevel = new float[3] { 0.3f, 0.67f, 1f };

	public GameObject[] dashFxPrefabsByDirection = new GameObject[0];

	public GameObject moveFxPrefab;

	public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
	{
		Loc.KeywordValue[] array = new Loc.KeywordValue[1];
		float radius = ArrayExtensions.SafeRandomAccess(radiusByLevel, LevelToIdx(level));
		array[0] = new Loc.KeywordValue("CELL", radius.ToString("0.#"), GetPositiveColor(virtualLevelOffset));
		return array;
	}

	protected override void OnEnabledEffect()
	{
		base.OnEnabledEffect();
		NetworkAvatar.IsCreateDashFxEnabled = false;
		NetworkAvatar.SetCustomMoveFx(moveFxPrefab);
		NetworkAvatar.SetCustomRunFx(dashFxPrefabsByDirection);
		NetworkAvatar.OnDashServerside += OnBeginDash;
	}

	protected override void OnDisabledEffect()
	{
		base.OnDisabledEffect();
		NetworkAvatar.IsCreateDashFxEnabled = true;
		NetworkAvatar.SetCustomMoveFx(null);
		NetworkAvatar.SetCustomRunFx(null);
		NetworkAvatar.OnDashServerside -= OnBeginDash;
	}

	private void OnBeginDash(Vector2 dashDirection, bool isDashCostPaid)
	{
		if (dashFxPrefabsByDirection.Length != 0)
		{
			// Splits the circle into equal sectors, one per prefab, shifted half a sector so each
			// is centred on its direction. With 8 prefabs the sectors are 45°, and a 100° dash
			// gives 122.5 / 45, so index 2.
			float sectorAngle = 360f / (float)dashFxPrefabsByDirection.Length;
			float shiftedAngle = BratavexUtility.GetAngleFromVector(dashDirection) + sectorAngle * 0.5f;
			// Wraps negative angles into 0 to 360 before the sector is computed.
			if (shiftedAngle < 0f)
			{
				shiftedAngle += 360f;
			}
			int sectorIndex = Mathf.FloorToInt(shiftedAngle / sectorAngle);
			// Angles near a full turn would index one past the end. For example, 340° with 8
			// prefabs gives 362.5 / 45, so 8, which wraps back to sector 0.
			if (sectorIndex >= dashFxPrefabsByDirection.Length)
			{
				sectorIndex = 0;
			}
			SpriteFx.Pool.Spawn(dashFxPrefabsByDirection[sectorIndex], NetworkAvatar.transform.position);
		}
	}

	protected override void OnUpdate()
	{
		base.OnUpdate();
	}

	public override bool Weaved()
	{
		return true;
	}
}

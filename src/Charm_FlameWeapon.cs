/*
 * Attaches a flame particle effect to the active weapon's blade and leaves flaming ground at the
 * avatar on each special attack swing. The effect follows weapon changes: OnWeaponActivated
 * removes the old effect and attaches a new one, and disabling removes it and unsubscribes the
 * swing handler.
 */
using System;
using static Loc;
using Mirror;
using UnityEngine;

public class Charm_FlameWeapon : Charm_StatusInstance
{
    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset,
        bool showAllLevel, bool ignoreAvatarStatus)
    {
        string radius;
        if (!showAllLevel)
        {
            var value = radiusByLevel.SafeRandomAccess(LevelToIdx(level));
            radius = value.ToString();
        }
        else
        {
            var minValue = radiusByLevel.SafeRandomAccess(0);
            var maxValue = radiusByLevel.SafeRandomAccess(maxLevel);
            radius = minValue.ToString() + "→" + maxValue.ToString();
        }

        // The CELL keyword shows the radius, or a lowest→maxLevel range, without a level color.
        return new[]
        {
            new Loc.KeywordValue("CELL", radius)
        };
    }

    #region Buff

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        if (WeaponController)
        {
            WeaponController.OnSpecialAttackSwing += CreateFlame;
        }
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        if (WeaponController)
        {
            WeaponController.OnSpecialAttackSwing -= CreateFlame;
        }

        // Disabling also removes the blade effect.
        Remove();
    }

    protected override void OnWeaponActivated(WeaponSimple weapon)
    {
        base.OnWeaponActivated(weapon);

        // Remove runs first so that Apply's applied guard lets it attach to the new weapon.
        Remove();
        Apply(weapon);
    }

    #endregion

    #region Effect

    private void Apply(WeaponSimple weapon)
    {
        if (!weapon)
        {
            return;
        }

        // At most one effect exists; applied records the weapon that holds it.
        if (!applied)
        {
            applied = weapon;

            // Create FX
            var body = weapon.mainWeaponBody;
            var fxObject = UnityEngine.Object.Instantiate(weaponFxPrefab, body.bladeArea.transform);
            weaponFxObject = fxObject.GetComponent<ParticleSystem>();
            weaponFxObject.transform.localPosition = Vector3.zero;
            weaponFxObject.transform.localRotation = Quaternion.identity;

            var shape = weaponFxObject.shape;
            // Matches the particle emitter shape to the blade area's size and offset, so flames
            // cover the blade.
            shape.scale = body.bladeArea.size;
            shape.position = body.bladeArea.offset;
        }
    }

    private void Remove()
    {
        if (applied)
        {
            applied = null;
            UnityEngine.Object.Destroy(weaponFxObject.gameObject);
            weaponFxObject = null;
        }
    }

    private void CreateFlame(int swing)
    {
        if (NetworkAvatar.NetworkflameGround)
        {
            // The radius comes from the level: level index 1 gives 0.4.
            NetworkAvatar.NetworkflameGround.CreateFlameGround(NetworkAvatar.transform.position, radiusByLevel.SafeRandomAccess(CurrentLevelToIdx()), 3);
        }
    }

    #endregion

    #region string

    /// <summary>
    /// Flame ground radius for each level index.
    /// </summary>
    public float[] radiusByLevel = new[] { 0.2f, 0.4f, 0.5f, 0.7f };

    #endregion

    #region Resource

    public GameObject weaponFxPrefab;
    private ParticleSystem weaponFxObject;
    private WeaponSimple applied = null;

    #endregion
}

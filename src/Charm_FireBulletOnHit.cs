/*
 * Fires a burst of bullets from the avatar when it takes damage on the server, limited by a short
 * cooldown. Enabling the effect subscribes FireBullet to the avatar's server-side damage event,
 * and disabling it removes the subscription. FireBullet clears chance and OnUpdate sets it back
 * once coolDownTimer completes, so at most one burst fires per cooldown.
 */
using UnityEngine;

public class Charm_FireBulletOnHit : Charm_Basic
{
    public NewWeaponFireData fireData;
    public string damageId = "Charm_ExplosionProofVest";
    public int[] countByLevel = new int[0];
    public float[] damageByLevel = new float[0];
    public Timer coolDownTimer = new Timer(0.5f);

    private bool chance = true;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string strDamageBase;
        string strCountBase;
        if(!showAllLevel)
        {
            strDamageBase = (damageByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp)).ToString();
            strCountBase = (countByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp)).ToString();
        }
        else
        {
            strDamageBase = (damageByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp)).ToString() + "→" + (damageByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp)).ToString();
            strCountBase = (countByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp)).ToString() + "→" + (countByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp)).ToString();
        }

        return new Loc.KeywordValue[]
        {
                new Loc.KeywordValue("COUNT", strCountBase, GetPositiveColor(virtualLevelOffset)),
                new Loc.KeywordValue("DAMAGE", strDamageBase)
        };
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();
        // The timer runs only after a burst has cleared chance, so idle time does not store up
        // extra bursts.
        if(!chance)
        {
            if(coolDownTimer.Update(Time.deltaTime))
            {
                chance = true;
            }
        }
    }
    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        NetworkAvatar.OnDamagedServerside += FireBullet;
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        NetworkAvatar.OnDamagedServerside -= FireBullet;
    }
    public void FireBullet(DamageInstance damage)
    {
        if(NetworkAvatar.IsDead)
            return;
        if(!chance)
            return;
        // Cleared before firing, so further hits within the same cooldown are ignored.
        chance = false;

        int level = CurrentLevelToIdx();
        for(int i = 0; i < countByLevel[level]; i++)
        {
            // Each bullet starts at the avatar and aims at a random point: a unit-circle sample
            // scaled by 2 to 5, so targets lie up to 5 units away in the XY plane.
            Vector3 currentPosition = NetworkAvatar.transform.position;
            fireData.CreateAttack(
                EDamageFromType.None,
                damageByLevel[level],
                damageId,
                true,
                NetworkAvatar,
                currentPosition,
                currentPosition + ((Vector3)UnityEngine.Random.insideUnitCircle * UnityEngine.Random.Range(2f, 5f)));
        }
    }
}

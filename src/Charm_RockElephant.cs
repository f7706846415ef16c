/*
 * When this active charm is cast on the server and its charge is ready, it fires a short volley of
 * stone bullets toward the nearest enemy and then goes on cooldown. The server tracks readiness
 * through chance and coolDownTimer, and clients derive the cooldown display from the synced
 * estimatedFireChanceTime. A dash whose cost was paid shortens a pending cooldown on both. Volley
 * damage scales from the avatar's DamageReduction stat by a level percent, and the bullet count
 * grows with attack speed.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class Charm_RockElephant : Charm_Active
{
    public int[] damagePercentByLevel = new int[] { 70, 95, 125, 160, 200 };
    public string damageId = "Charm_RockElephant";

    /// <summary>
    /// The cooldown length in seconds; its time value also serves as the displayed cooldown and as
    /// the divisor for the client ratio.
    /// </summary>
    public Timer coolDownTimer = new Timer(15);
    public float coolDownReductionOnDash = 3;
    /// <summary>
    /// This server-side flag is true while a volley is available; SpawnFlag clears it and Update
    /// restores it when the timer completes.
    /// </summary>
    bool chance = true;


    [Header("StoneBullet")]
    public GameObject stoneBulletPrefab;
    public int defaultStoneBulletCount = 3;
    /// <summary>
    /// One extra bullet is added per this many attack-speed points, using integer division; attack
    /// speed 40 gives 3 + 2 = 5 bullets.
    /// </summary>
    public int additionalStoneBulletCountByATKSpeed = 15;
    public float stoneBulletCreateRadius = 1.5f;

    /// <summary>
    /// The network time at which the charge is expected back; it is synced so that clients can
    /// compute the cooldown ratio without the server timer.
    /// </summary>
    [SyncVar]
    public float estimatedFireChanceTime;

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string valueText;
        if (!showAllLevel)
        {
            valueText = damagePercentByLevel.SafeRandomAccess(LevelToIdx(level)).ToString();
        }
        else
        {
            valueText = damagePercentByLevel.SafeRandomAccess(0).ToString() + "→" +
                        damagePercentByLevel.SafeRandomAccess(maxLevel).ToString();
        }

        return new Loc.KeywordValue[] {
                new Loc.KeywordValue("PERCENT", valueText, GetPositiveColor(virtualLevelOffset)),
                new Loc.KeywordValue("COUNT", defaultStoneBulletCount.ToString()),
                new Loc.KeywordValue("ATKSPEED", additionalStoneBulletCountByATKSpeed.ToString()),
            };
    }
    protected override Loc.KeywordValue[] BuildActiveKeywords(int level, int virtualLevelOffset)
    {
        List<Loc.KeywordValue> list = new List<Loc.KeywordValue>(base.BuildActiveKeywords(level, virtualLevelOffset));
        list.Add(new Loc.KeywordValue("REDUCT", coolDownReductionOnDash.ToString("F1")));
        return list.ToArray();
    }
    protected override void OnConnected(int instanceID)
    {
        base.OnConnected(instanceID);

        // This subscription is paired with the removal in OnDisconnected so that no handler is
        // left on the avatar.
        NetworkAvatar.OnDashServerside += HandleDash;
    }
    protected override void OnDisconnected()
    {
        base.OnDisconnected();

        NetworkAvatar.OnDashServerside -= HandleDash;
    }
    protected override void Update()
    {
        base.Update();

        if (!isServer)
            return;
        // The timer only runs while a charge is pending, and only on the server.
        if (!chance && coolDownTimer.Update(Time.deltaTime))
        {
            chance = true;
        }
    }
    public override float GetCooldownTime(out bool changeByLevel, int level, int virtualLevelOffset)
    {
        changeByLevel = false;

        // The cooldown is fixed and does not vary with level.
        return coolDownTimer.time;
    }
    public override float GetCooldownRatio()
    {
        if (isServer)
        {
            if (!chance)
                return 1 - coolDownTimer.Ratio;
            else
                return 0;
        }
        else
        {
            // The client uses remaining time over the full duration, clamped; 6 seconds left of 15
            // gives 0.4.
            return Mathf.Clamp01((float)(estimatedFireChanceTime - NetworkTime.time) / coolDownTimer.time);
        }

    }
    protected override void FireCastingServer(Vector3 aimedPosition, UnitAvatar aimedTarget)
    {
        base.FireCastingServer(aimedPosition, aimedTarget);

        SpawnFlag(aimedPosition);
    }
    void SpawnFlag(Vector3 pos)
    {
        // A cast during cooldown performs only the base cast.
        if (!chance)
            return;
        chance = false;

        estimatedFireChanceTime = (float)(NetworkTime.time + coolDownTimer.time);

        // Example: DamageReduction 50 at 95% gives 47.5.
        float dmg = NetworkAvatar.GetCustomStat(ECustomStat.DamageReduction) * damagePercentByLevel.SafeRandomAccess(CurrentLevelToIdx()) * 0.01f;

        // The damage is kept at least 1, for instance when the stat is zero.
        dmg = Mathf.Clamp(dmg, 1, float.PositiveInfinity);

        int cnt = defaultStoneBulletCount + NetworkAvatar.GetCustomStat(ECustomStat.AttackSpeed) / additionalStoneBulletCountByATKSpeed;

        Vector3 enemyPos = pos;
        // The search looks for the nearest enemy within 25 units of the aimed point, then within
        // 25 units of the avatar; if neither finds one, the volley heads at the aimed point.
        var enemy = PlayerInputController.SearchTargetNearestPoint(NetworkAvatar, pos, 25f);
        if (enemy != null)
        {
            enemyPos = enemy.transform.position;
        }
        else
        {
            enemy = PlayerInputController.SearchTargetNearestPoint(NetworkAvatar, (Vector2)NetworkAvatar.transform.position, 25f);
            if (enemy != null)
            {
                enemyPos = enemy.transform.position;
            }
        }

        StartCoroutine(FireStoneBulletCoroutine(dmg, cnt, enemyPos));
    }
    void HandleDash(Vector2 dashDir, bool isDashCostPaid)
    {
        if (!IsEffectEnabled)
            return;
        if (!isDashCostPaid)
            return;
        // The reduction applies only while a charge is pending and is applied to both the server
        // timer and the synced ready time, so that clients' ratio matches the server.
        if (!chance)
        {
            coolDownTimer.AddTimer(coolDownReductionOnDash);

            estimatedFireChanceTime -= coolDownReductionOnDash;
        }
    }

    IEnumerator FireStoneBulletCoroutine(float damage, float stoneBulletCount, Vector3 pos)
    {
        // A counter of 0 or 1 decides when to pause: a 0.05-second wait follows whenever it
        // reaches 0, so bullets come out in bursts of one or two.
        int counter = Random.Range(0, 2);
        Vector3 dir = pos - NetworkAvatar.transform.position;
        // The bullets aim 3 units beyond the target along the line from the avatar, one unit
        // lower.
        Vector3 targetPos = dir.normalized * (3 + dir.magnitude) + NetworkAvatar.transform.position + Vector3.down;

        for (int i = 0; i < stoneBulletCount; i++)
        {
            // Each bullet starts in a random direction from the avatar, at a distance between 0.4
            // and stoneBulletCreateRadius.
            Vector3 pos2 = NetworkAvatar.transform.position + (Vector3)(Random.insideUnitCircle.normalized * Random.Range(0.4f, stoneBulletCreateRadius));

            Bullet.Pool.Spawn(stoneBulletPrefab, pos2, true, EDamageFromType.None, damageId, damage, 1, 1f, this.NetworkAvatar, NetworkAvatar.GetHostileFactionLayers(), 0.9f, pos2, targetPos);

            if (counter == 0)
            {
                yield return new WaitForSeconds(0.05f);

                counter = Random.Range(0, 2);
            }
            else
                counter--;
        }
    }
}

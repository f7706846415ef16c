/*
 * Fires a timed volley of elemental bullets around the aimed position when the charm is cast on
 * the server, then waits out a cooldown. A cast picks the avatar's highest damage stat (or all
 * tied ones) and starts a coroutine that spawns countByLevel bullets with randomized spread and
 * spacing. Each bullet also sends an effect RPC to clients. The server tracks readiness with
 * chance and coolDownTimer. Clients estimate the cooldown from the synced estimatedFireChanceTime.
 */
using Cysharp.Threading.Tasks;
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Charm_FireBulletInRange : Charm_Active
{
    [Header("Fire Bullet")]
    public int[] countByLevel = new int[0];
    public float[] damageRatioByLevel = new float[0];
    public string damageId = "Charm_FireBulletInRange";

    public List<GameObject> bulletPrefabs = new List<GameObject>();
    public float fireRadiusError = 0.65f;
    public float fireInterval = 0.2f;
    public float fireIntervalError = 0.1f;
    [Header("Cooldown")]
    public Timer coolDownTimer = new Timer(3f);

    /// <summary>
    /// True while the charm may fire; each cast clears it, and the server-side Update sets it back
    /// once coolDownTimer.Update returns true.
    /// </summary>
    private bool chance = true;

    [Header("FireFx")]
    public GameObject fireFxPrefab;
    private Coroutine currentCoroutine = null;

    /// <summary>
    /// The server writes the end time of the current cooldown here, and it is synced so clients can
    /// work out a cooldown ratio without seeing chance or the timer.
    /// </summary>
    [SyncVar]
    public float estimatedFireChanceTime; // Time.time이 아니라 NetworkTime.time이다

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        string strBase;
        if(!showAllLevel)
        {
            strBase = countByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }
        else
        {
            strBase = countByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp).ToString() + "→" + countByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp).ToString();
        }

        string strCount;
        if(!showAllLevel)
        {
            strCount = (damageRatioByLevel.SafeRandomAccess(LevelToIdx(level), ArrayExtensions.ERandomAccessType.Clamp)).ToString();
        }
        else
        {
            string strBaseMin = (damageRatioByLevel.SafeRandomAccess(0, ArrayExtensions.ERandomAccessType.Clamp)).ToString();
            string strBaseMax = (damageRatioByLevel.SafeRandomAccess(maxLevel, ArrayExtensions.ERandomAccessType.Clamp)).ToString();
            strCount = strBaseMin + "→" + strBaseMax;
        }

        return new Loc.KeywordValue[]
        {
                new Loc.KeywordValue("COUNT", strBase, GetPositiveColor(virtualLevelOffset)),
                new Loc.KeywordValue("PERCENT", strCount, GetPositiveColor(virtualLevelOffset)),
                new Loc.KeywordValue("TIME", coolDownTimer.time.ToString("0.#"))
        };
    }

    protected override void Update()
    {
        base.Update();
        // Only the server advances the cooldown; clients use estimatedFireChanceTime instead.
        if(!isServer)
            return;
        if(!chance)
        {
            if(coolDownTimer.Update(Time.deltaTime))
            {
                chance = true;
            }
        }
    }
    public override float GetCooldownTime(out bool changeByLevel, int level, int virtualLevelOffset)
    {
        changeByLevel = false;
        return coolDownTimer.time;
    }
    public override float GetCooldownRatio()
    {
        if(isServer)
        {
            if(!chance)
            {
                // On the server this is 1 minus the timer's Ratio during cooldown, and 0 once a
                // shot is ready.
                return 1 - coolDownTimer.Ratio;
            }

            return 0;
        }

        // Clients divide the remaining time by the cooldown length: estimatedFireChanceTime 10.0,
        // NetworkTime 8.5 and a 3-second cooldown give 0.5; once that time passes, the negative
        // value clamps to 0.
        return Mathf.Clamp01((float)(estimatedFireChanceTime - NetworkTime.time) / coolDownTimer.time);
    }
    protected override void FireCastingServer(Vector3 aimedPosition, UnitAvatar aimedTarget)
    {
        base.FireCastingServer(aimedPosition, aimedTarget);
        // A cast during cooldown still runs the base casting logic but fires nothing.
        if(!chance)
            return;

        chance = false;
        // This is stored in NetworkTime seconds to match the client-side formula in
        // GetCooldownRatio.
        estimatedFireChanceTime = (float)NetworkTime.time + coolDownTimer.time;
        List<int> allElementalDamages = new List<int>();
        int physicalDamage = NetworkAvatar.GetCustomStat(ECustomStat.PhysicalDamage);
        int fireDamage = NetworkAvatar.GetCustomStat(ECustomStat.FireDamage);
        int iceDamage = NetworkAvatar.GetCustomStat(ECustomStat.IceDamage);
        int lightningDamage = NetworkAvatar.GetCustomStat(ECustomStat.LightningDamage);

        allElementalDamages.Add(physicalDamage);
        allElementalDamages.Add(fireDamage);
        allElementalDamages.Add(iceDamage);
        allElementalDamages.Add(lightningDamage);

        // Sorting in descending order puts the highest stat first, and every stat equal to it is
        // collected below, so ties keep several types; physical 50, fire 50, ice 20, lightning 10
        // yields Physical and Fire, each at 50.
        allElementalDamages.Sort((a, b) => b.CompareTo(a));

        List<EDamageElementalType> elementalTypes = new List<EDamageElementalType>();
        List<int> elementalDamages = new List<int>();
        if(allElementalDamages[0] == physicalDamage)
        {
            elementalTypes.Add(EDamageElementalType.Physical);
            elementalDamages.Add(physicalDamage);
        }
        if(allElementalDamages[0] == fireDamage)
        {
            elementalTypes.Add(EDamageElementalType.Fire);
            elementalDamages.Add(fireDamage);
        }
        if(allElementalDamages[0] == iceDamage)
        {
            elementalTypes.Add(EDamageElementalType.Ice);
            elementalDamages.Add(iceDamage);
        }
        if(allElementalDamages[0] == lightningDamage)
        {
            elementalTypes.Add(EDamageElementalType.Lightning);
            elementalDamages.Add(lightningDamage);
        }

        // The ratio table is in percent, so an entry of 150 becomes a 1.5 multiplier; the handle
        // is kept so that disabling the effect can stop a volley partway through.
        currentCoroutine = StartCoroutine(ThrowBulletCoroutine(aimedPosition,
            countByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp),
            damageRatioByLevel.SafeRandomAccess(CurrentLevelToIdx(), ArrayExtensions.ERandomAccessType.Clamp) / 100f,
            elementalTypes,
            elementalDamages));
    }
    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();

        // Zeroing the synced time makes the client numerator negative, so clients show a ratio of
        // 0.
        coolDownTimer.Ratio = 0;
        estimatedFireChanceTime = 0;
    }
    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        // Stops a volley still in progress so that no further bullets spawn after disabling.
        if(currentCoroutine != null)
        {
            StopCoroutine(currentCoroutine);
            currentCoroutine = null;
        }

        coolDownTimer.Ratio = 0;
        estimatedFireChanceTime = 0;
    }
    IEnumerator ThrowBulletCoroutine(Vector3 aimedPosition, int count, float damageRatio, List<EDamageElementalType> elementalTypes, List<int> elementalDamages)
    {
        int throwCounter = 0;
        while(throwCounter < count)
        {
            // Each bullet independently picks one of the tied highest-damage types with equal
            // odds.
            int randIndex = UnityEngine.Random.Range(0, elementalTypes.Count);

            int baseDamage = elementalDamages[randIndex];
            // The insideUnitCircle offset lies in the XY plane, so with fireRadiusError 0.65 each
            // bullet lands up to 0.65 units from the aimed point.
            Vector3 bulletPos = aimedPosition + ((Vector3)UnityEngine.Random.insideUnitCircle * fireRadiusError);
            float finalDamage = baseDamage * damageRatio;
            // The prefab is looked up by the elemental type's integer value, so bulletPrefabs must
            // follow EDamageElementalType order.
            Bullet.Pool.Spawn(bulletPrefabs[(int)elementalTypes[randIndex]], NetworkAvatar.transform.position, true,
                                EDamageFromType.None, damageId, finalDamage, 25,
                                5f, NetworkAvatar,
                                NetworkAvatar.GetHostileFactionLayers(EDamageFromType.None),
                                startPosition: NetworkAvatar.transform.position,
                                targetPosition: bulletPos,
                                elementalType: elementalTypes[randIndex]);

            RpcFireFx();

            // Breaking here skips the wait after the last bullet; between bullets the delay is
            // fireInterval plus jitter, so 0.2 ± 0.1 gives 0.1 to 0.3 seconds.
            if(++throwCounter >= count)
                break;
            yield return new WaitForSeconds(fireInterval + UnityEngine.Random.Range(-fireIntervalError, fireIntervalError));
        }
    }
    [ClientRpc]
    private void RpcFireFx()
    {
        if(NetworkAvatar == null)
            return;

        // Runs on each client; SetTransparentOnMultiplayer receives 1 for the locally owned avatar
        // and 0 for the others.
        if(fireFxPrefab != null)
        {
            var spriteFx = SpriteFx.Pool.Spawn(fireFxPrefab, NetworkAvatar.transform.position);
            spriteFx.SetTransparentOnMultiplayer(true, NetworkAvatar.isOwned ? 1 : 0);
        }
    }
}

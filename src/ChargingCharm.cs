using System;
using UnityEngine;

/// <summary>
/// The charge of a frost-relic charm, a component beside it: while the charm's effect is on it
/// charges for its charge time (defaultChargeTimer, shortened by the avatar's cooldown recovery
/// speed) and is then available; ActivateChargingCharm spends an available charge and fires,
/// ActivateChargingCharmNoCount fires without spending it. A fire raises OnFire on its charm with
/// the shots to make (one, and one more a point of CHARGINGCHARMAMPLIFY), the damage multiplier
/// given, the MP damage multiplier (1) and the flat MP damage (0), and OnFireGlobal with the avatar
/// for the charms that answer every frost relic.
/// </summary>
public class ChargingCharm : MonoBehaviour
{
    public static Action<UnitAvatar> OnFireGlobal;

    public float defaultChargeTimer = 3f;
    public Action<int, float, float, float> OnFire;
    public bool isAvailable;

    private UnitAvatar avatar;
    private bool isEffectEnabled;
    private float chargeTime;
    private float charged;

    public void SetAvatar(UnitAvatar avatar)
    {
        this.avatar = avatar;
        UpdateChargeTime();
    }

    public void EnableEffect()
    {
        isEffectEnabled = true;
        UpdateChargeTime();
    }

    public void DisableEffect()
    {
        isEffectEnabled = false;
        isAvailable = false;
        charged = 0f;
    }

    public float GetChargeTimer()
    {
        return chargeTime;
    }

    public void UpdateChargeTime()
    {
        int recovery = avatar ? avatar.GetCustomStat(ECustomStat.CooldownRecoverySpeed) : 0;
        chargeTime = defaultChargeTimer * 100f / (100f + Mathf.Max(recovery, 0));
    }

    public void ActivateChargingCharm(float damageMultiplier = 1f)
    {
        if (!isAvailable)
        {
            return;
        }
        isAvailable = false;
        charged = 0f;
        Fire(damageMultiplier);
    }

    public void ActivateChargingCharmNoCount(float damageMultiplier)
    {
        Fire(damageMultiplier);
    }

    private void Fire(float damageMultiplier)
    {
        OnFire?.Invoke(1 + avatar.GetCustomStatUnsafe("CHARGINGCHARMAMPLIFY"), damageMultiplier, 1f, 0f);
        OnFireGlobal?.Invoke(avatar);
    }

    private void Update()
    {
        if (isEffectEnabled && !isAvailable)
        {
            charged += Time.deltaTime;
            isAvailable = charged >= chargeTime;
        }
    }
}

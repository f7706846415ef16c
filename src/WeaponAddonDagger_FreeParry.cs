/*
 * Turns on the dagger's freeParry flag and rewards each parry on the server with a buff and a mana
 * refund. OnParry applies parryBuff to the owner, heals a percentage of max MP, then sends a
 * TargetRpc so only the owner's client shows the effect, sound and floating number. BuildKeywords
 * feeds the same numbers into the description text.
 */
using System;
using System.Collections.Generic;
using Heathen.SteamworksIntegration;
using Mirror;
using UnityEngine;

public class WeaponAddonDagger_FreeParry : WeaponAddonCommon_StatusUnsafe
{
    public CharacterBuff parryBuff;
    /// <summary>
    /// Percent of MaxMp refunded per parry; 0 or less skips both the refund and its visual.
    /// </summary>
    public int mpGainPercentOnParry = 20;

    public GameObject mpGainFxPrefab;
    public FMODUnity.EventReference mpGainFxEvent;

    public override Loc.KeywordValue[] BuildKeywords() {
        var keywords = new List<Loc.KeywordValue>(base.BuildKeywords());

        if (parryBuff) {
            keywords.Add(new Loc.KeywordValue("DURATION",parryBuff.defaultDuration.ToString()));
            
            var statusInstance = parryBuff as CharacterBuff_StatusInstance;
            if (statusInstance != null) {
                // Every MP_REGEN entry adds its own MPREGEN keyword, so two such entries give two
                // keywords.
                foreach (var s in statusInstance.add) {
                    if (s.id=="MP_REGEN") {
                        keywords.Add(new Loc.KeywordValue("MPREGEN",s.value.ToString()));
                    }
                }
            }
            
        }
        
        keywords.Add(new Loc.KeywordValue("MPGAINONPARRY",mpGainPercentOnParry.ToString()));
        return keywords.ToArray();
    }

    protected override void OnEnableAddon() {
        base.OnEnableAddon();
        var weapon = parent as WeaponSimple_Dagger;
        if (weapon != null) weapon.freeParry = true;
    }

    protected override void OnDisableAddon() {
        base.OnDisableAddon();
        var weapon = parent as WeaponSimple_Dagger;
        if (weapon != null) weapon.freeParry = false;
    }

    public override void OnParry(DamageInstance damage) {
        base.OnParry(damage);

        if (parent.Networkowner) {
            if (parryBuff) {
                parent.Networkowner.unitAvatar.ApplyBuff(parryBuff);
            }

            if (mpGainPercentOnParry>0) {
                // Dividing by 100f makes the product a float before rounding; MaxMp 130 at 20%
                // gives 26, and 117 gives 23.4, rounded to 23.
                var amount = Mathf.RoundToInt(parent.Networkowner.unitAvatar.MaxMp * mpGainPercentOnParry / 100f);
                parent.Networkowner.unitAvatar.HealMp(amount);
                
                // The amount is passed along so the client shows the same rounded value the server
                // healed.
                TargetCreateMpGainFx(parent.Networkowner.connectionToClient,parent.Networkowner.transform.position, amount);
            }
            
            
        }

    }

    [TargetRpc]
    void TargetCreateMpGainFx(NetworkConnectionToClient conn, Vector3 position, int amount) {
        if (mpGainFxPrefab) {
            SpriteFx.Pool.Spawn(mpGainFxPrefab, position);
        }

        if (!mpGainFxEvent.IsNull) {
            FMODUnity.RuntimeManager.PlayOneShot(mpGainFxEvent, position);
        }
        var entity = KeywordDatabase.GetEntity("MP");
        var dmgPart = UIManager.Pool.Spawn<UI_DamageParticle>(position+(Vector3)UnityEngine.Random.insideUnitCircle);
        
        // Falls back to plain white text when the MP keyword entry is missing.
        if (entity!=null)
            dmgPart.SetDamage("<sprite=\"Keyword\" name=MP> +"+amount,entity.textColor);
        else 
            dmgPart.SetDamage("+"+amount,Color.white);
    }
}

/*
 * Base for addons attached to a WeaponSimple. EnableAddon and DisableAddon flip isEnabled and call
 * the matching virtual hook only on a real state change, so subclasses add and remove their
 * effects without applying them twice. GetEffectText fills the localized text with the keywords
 * from BuildKeywords.
 */
using System;
using Mirror;
using UnityEngine;

public class WeaponAddon : NetworkBehaviour
{
    public LocalizedString effectText = new("WeaponAddon_X_Effect");
    [SerializeField] public WeaponSimple parent;

    protected bool isEnabled;

    public void EnableAddon()
    {
        if (isEnabled) return;
        Debug.Log("Enable Addon : " + name);

        isEnabled = true;
        OnEnableAddon();
    }
    protected virtual void OnEnableAddon()
    {
    }

    public void DisableAddon()
    {
        if (!isEnabled) return;

        isEnabled = false;
        OnDisableAddon();
    }
    protected virtual void OnDisableAddon()
    {
    }

    public virtual void OnParry(DamageInstance damage)
    {
    }

    public virtual Loc.KeywordValue[] BuildKeywords()
    {
        return new Loc.KeywordValue[0];
    }

    public string GetEffectText()
    {
        // The outer KeywordDatabase.Convert runs after the keyword values are inserted, so tag
        // text carried inside those values is converted as well.
        return KeywordDatabase.Convert(Loc.Convert(KeywordDatabase.Convert(effectText.ToString()), BuildKeywords()));
    }

    public virtual NewWeaponFireData GetFireData(int param)
    {
        return null;
    }
}

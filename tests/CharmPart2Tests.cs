using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

/// <summary>C14-C27, U14: the charms of Items.xml from 1201, given as the second charm keeper gives them.</summary>
public partial class CharmTests
{
    T Prefab<T>(string path) where T : Component => Resources.Load<GameObject>(path).GetComponent<T>();

    [Fact]
    public void DebuffsPutOnFoesFeedTheFrostAndIgniteCharms()
    {
        Give("Charm_FrozenMemory");
        Give("Charm_MagmaBead");
        EngineLoop.RunFrames(40, Frame);
        dummy.ApplyDebuff(Prefab<CharacterDebuff>("Debuff/Frostbite"), avatar);
        EngineLoop.RunFrames(2, Frame);
        Assert.Equal(21, Stat("IceDamage"));

        dummy.ApplyDebuff(Prefab<CharacterDebuff>("Debuff/Burn"), avatar);
        Assert.Equal(195f, dummy.hp);
        dummy.ApplyDebuff(Prefab<CharacterDebuff>("Debuff/Burn"), avatar);
        Assert.Equal(195f, dummy.hp);
    }

    [Fact]
    public void KillingABurningFoeBlastsThoseBesideIt()
    {
        Give("Charm_BurnExplosion");
        GameObject other = Object.Instantiate(Resources.Load<GameObject>("Unit/TrainingDummy"), dummy.transform.position + new Vector3(0.5f, 0f), Quaternion.identity);
        NetworkServer.Spawn(other);
        EngineLoop.RunFrames(2, Frame);
        dummy.ApplyDebuff(Prefab<CharacterDebuff>("Debuff/Burn"), avatar);
        dummy.ApplyDamage(DamageInstance.GetDamage(avatar, "Test", dummy.transform.position, uint.MaxValue, 500f, EDamageType.Normal));
        EngineLoop.RunFrames(2, Frame);
        Assert.Equal(190f, other.GetComponent<UnitAvatar>().hp);
    }

    [Fact]
    public void AParryStrikesBackAtTheAttacker()
    {
        Give("Charm_VenomSporePouch");
        Give("Charm_GuardCounter");
        avatar.GetComponent<WeaponControllerSimple>().EquipWeapon(false, 0);
        avatar.SetPosition(dummy.transform.position + new Vector3(-1.2f, 0f), true);
        input.aimAction.Set((Vector2)dummy.transform.position);
        input.subAttackAction.Set(1f);
        EngineLoop.RunFrames(3, Frame);
        avatar.ApplyDamage(DamageInstance.GetDamage(dummy, "Test", dummy.transform.position, dummy.GetHostileFactionLayers(), 10f,
            EDamageType.Normal, EDamageFromType.DirectAttack, new Vector2(-1f, 0f)));
        EngineLoop.RunFrames(10, Frame);
        Assert.Equal(100f, avatar.hp);
        Assert.Equal(200f - 26f - 20f, dummy.hp);
    }
}

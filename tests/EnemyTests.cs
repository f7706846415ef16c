using System.Linq;
using Mirror;
using UnityEngine;
using Xunit;

/// <summary>
/// U16-U20 through the start's scene and the enemies' prefabs: the rules the ranged, support and
/// elite kinds rest on (a blast hurting by faction, a healer healing only its allies, a summoner's
/// withering minions).
/// </summary>
public class EnemyTests : EngineTest
{
    readonly PlayerAvatar avatar;

    public EnemyTests()
    {
        Program.Boot();
        avatar = Program.ChooseProfile(1);
        EngineLoop.RunFrames(90, Frame);
    }

    UnitAvatar Spawn(string kind, Vector3 offset)
    {
        UnitAvatar unit = UnitDatabase.GetSpawnEntity(kind).Spawn(0, avatar.transform.position + offset, null);
        NetworkServer.Spawn(unit.gameObject);
        return unit;
    }


    [Fact]
    public void GrenadiersBombLandsWhereItAimedAndItsBlastHurtsTheAvatarButNotItsFellowMonster()
    {
        UnitAvatar grenadier = Spawn("Grenadier", new Vector3(5, 0));
        UnitAvatar fellow = Spawn("Scarecrow", new Vector3(0.5f, 0));
        float avatarHp = avatar.hp, fellowHp = fellow.hp;
        for (int i = 0; i < 900 && avatar.hp == avatarHp; i++)
        {
            EngineLoop.RunFrame(Frame);
        }

        Assert.True(avatar.hp < avatarHp);
        Assert.Equal(fellowHp, fellow.hp);
        Assert.Contains(UIManager.Instance.GetComponentsInChildren<UI_AOEWarning>(true), w => w is UI_AOEWarning_RangeAttackLine);
    }

    [Fact]
    public void DoctorHealsItsWoundedAllyButNotAVillagerBesideIt()
    {
        UnitAvatar ally = Spawn("Scarecrow", new Vector3(6, 0));
        GameObject npc = Object.Instantiate(Resources.Load<GameObject>("NPC/Merchant_Duck"), avatar.transform.position + new Vector3(6, 0.5f), Quaternion.identity);
        NetworkServer.Spawn(npc);
        UnitAvatar villager = npc.GetComponent<UnitAvatar>();
        Spawn("Doctor", new Vector3(4, 0));
        ally.SetHp(ally.MaxHp / 2);
        villager.SetHp(villager.MaxHp / 2);
        Run(12f);

        Assert.True(ally.hp > ally.MaxHp / 2);
        Assert.Equal(villager.MaxHp / 2, villager.hp);
    }

    [Fact]
    public void PoisonDemonSummonsUpToThreeFollowersThatWither()
    {
        UnitAvatar demon = Spawn("PoisonDemon", new Vector3(5, 0));
        Run(20f);
        Assert.InRange(demon.FollowersCount, 1, 3);
        UnitAvatar minion = CombatManager.Instance.AllCreatures.First(u => u.Leader == demon && !u.IsDead);
        float hp = minion.hp;
        Run(1f);
        Assert.True(minion.hp < hp || minion.IsDead);
    }
}

using System.Collections.Generic;
using Mirror;
using UnityEngine;

/// <summary>
/// The root demon boss's body, never a target itself: it raises its roots (CreateRoot, one of
/// rootPrefabs at each of rootOffsets), each a unit of its own, and hands them the boss's calls
/// (appear, eyes, attacks, the death's phases). When every root is destroyed it takes the last
/// hit as its own at 0 HP, so its boss AI enters the dramatic death.
/// </summary>
public class Unit_RootDemon : UnitAvatar, IHardPatternUnit
{
    [Header("Roots")]
    public Unit_RootDemonPart[] rootPrefabs = new Unit_RootDemonPart[0];
    public Vector2[] rootOffsets = new Vector2[0];
    public List<Unit_RootDemonPart> roots = new List<Unit_RootDemonPart>();

    private Vector2 summonPreventArea_lb, summonPreventArea_rt;
    private int appearEndCount;

    public bool HardPatternActivated { get; set; }
    public bool IsAppeared { get; private set; }
    public int CurPartRootCount => roots.Count;
    public List<Unit_RootDemonPart> EyeopenedRoots => roots.FindAll(r => r.IsEyeOpened && !r.isDestroyed);

    public override void OnStartServer()
    {
        base.OnStartServer();
        NetworkcanBeTarget--;
    }

    public void SetSummonPreventArea(Vector2 lb, Vector2 rt)
    {
        summonPreventArea_lb = lb;
        summonPreventArea_rt = rt;
    }

    public List<Unit_RootDemonPart> CreateRoot()
    {
        var created = new List<Unit_RootDemonPart>();
        for (int i = 0; i < rootPrefabs.Length; i++)
        {
            var root = Instantiate(rootPrefabs[i], transform.position + (Vector3)rootOffsets[i], Quaternion.identity);
            root.parent = this;
            root.hardPatternActivated = HardPatternActivated;
            root.SetBossZone(summonPreventArea_lb, summonPreventArea_rt);
            NetworkServer.Spawn(root.gameObject);
            root.OnDamagedServerside += OnRootDamaged;
            created.Add(root);
        }
        roots.AddRange(created);
        return created;
    }

    private void OnRootDamaged(DamageInstance damage)
    {
        if (hp > 0f && roots.TrueForAll(r => r.isDestroyed))
        {
            Networkhp = 0f;
            OnDamagedServerside?.Invoke(damage);
        }
    }

    public bool Attack(int rootIndex, UnitAvatar target)
    {
        var root = roots[rootIndex];
        if (target == null || root.IsDead || root.trueDiePhase > 0)
            return false;
        root.Attack(target);
        return true;
    }

    public void Appear()
    {
        IsAppeared = roots.Count == 0;
        appearEndCount = 0;
        roots.ForEach(r => r.Appear());
    }

    public void AppearEndSignal()
    {
        if (++appearEndCount >= roots.Count)
            IsAppeared = true;
    }

    public void SkipAppear()
    {
        roots.ForEach(r => r.SkipAppear());
        IsAppeared = true;
    }

    public void SetUpRootEye()
    {
        roots.ForEach(r => r.OpenEye(true));
    }

    /// <summary>Phase 1 opens the roots' eyes for the death; phase 2 kills them.</summary>
    public void SetRootDiePhase(int phase)
    {
        foreach (var root in roots)
        {
            root.NetworktrueDiePhase = phase;
            if (phase == 1)
                root.OpenEye_DramaticDie();
            else if (phase == 2)
                root.DieTruly();
        }
    }
}

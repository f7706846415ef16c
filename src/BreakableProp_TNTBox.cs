/*
 * A breakable box that, on the server, throws TNT bullets outward: a damaging hit that breaks it
 * throws every bomb still held, while ThrowTNT on an unbroken box throws about a quarter of the
 * total and keeps the rest. Its FSM moves from IDLE to 66 to 33 as HP falls, and to BROKEN from
 * any of these.
 */
using System.Collections.Generic;
using UnityEngine;

public class BreakableProp_TNTBox : BreakableProp
{
    [Header("TNT Box")]
    public int tntCount = 10;
    public float tntDamage = 10;
    public GameObject tntPrefab;

    /// <summary>
    /// Bombs not yet thrown; reset to tntCount in Awake.
    /// </summary>
    int tntCounter;
    protected override void Awake()
    {
        base.Awake();

        tntCounter = tntCount;
    }

    protected override List<FSMTransitionMetadata> GetTransition()
    {
        var list = new List<FSMTransitionMetadata>();

        list.Add(new FSMTransitionMetadata("IDLE", "BROKEN", condition: new FSMTransitionCriteria(() => IsBroken)));
        list.Add(new FSMTransitionMetadata("66", "BROKEN", condition: new FSMTransitionCriteria(() => IsBroken)));
        list.Add(new FSMTransitionMetadata("33", "BROKEN", condition: new FSMTransitionCriteria(() => IsBroken)));

        // There is no IDLE to 33 transition, so the box reaches 33 only through 66.
        list.Add(new FSMTransitionMetadata("IDLE", "66", condition: new FSMTransitionCriteria(() => HPRatio < 0.66f)));
        list.Add(new FSMTransitionMetadata("66", "33", condition: new FSMTransitionCriteria(() => HPRatio < 0.33f)));

        return list;
    }



    public override EApplyDamageResult ApplyDamage(DamageInstance instance)
    {
        EApplyDamageResult ret = base.ApplyDamage(instance);

        if (isServer == true && ret == EApplyDamageResult.OK)
        {
            if (IsBroken)
            {
                ThrowTNT();
            }
        }

        return ret;
    }

    public void ThrowTNT()
    {
        if (isServer == false)
            return;

        if (IsBroken)
        {
            for (int i = 0; i < tntCounter; i++)
            {
                CreateTNT();
            }

            return;
        }

        // With tntCount 10: 10 / 4 gives 2, plus -1, 0 or 1 gives 1 to 3, then clamped so no more
        // than remain are thrown.
        int count = (int)(tntCount / 4f) + UnityEngine.Random.Range(-1, 2);
        count = Mathf.Clamp(count, 1, tntCounter);
        tntCounter -= count;

        for (int i = 0; i < count; i++)
        {
            CreateTNT();
        }
    }

    void CreateTNT()
    {
        // One direction drives both the launch point one unit out and the landing point 1.5 to 4
        // units out, so each bomb flies away from the box.
        var circle = UnityEngine.Random.insideUnitCircle.normalized;
        var origin = transform.position + (Vector3)(circle.normalized * 1f);
        var target = transform.position + (Vector3)circle * UnityEngine.Random.Range(1.5f, 4f);

        float totalDamage = tntDamage;
        int trap_env;
        // TRAPDAMAGE is a percent bonus: 10 damage with a value of 50 becomes 15.
        if (DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("TRAPDAMAGE", out trap_env))
        {
            totalDamage += totalDamage * (trap_env / 100f);
        }
        Bullet.Pool.Spawn(tntPrefab, origin, false, EDamageFromType.Trap, "Prop_TNT",
            totalDamage, 25, 1f, null, uint.MaxValue, 0.25f, origin, target);
    }
}

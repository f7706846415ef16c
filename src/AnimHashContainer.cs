/*
 * Caches Animator name hashes from Animator.StringToHash, and keeps a reverse map so a hash can be
 * turned back into its name. A lazily created singleton fills the named hash properties in its
 * private constructor. GetHash also accepts any other string and stores it on first request.
 * Because of this, later lookups and FindStringFromHash all work from the same pair of
 * dictionaries, and FSMTransitionMetadata relies on GetHash to turn state names into ints.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimHashContainer
{
    /// <summary>
    /// Backing field for Instance, which stays null until Instance is first read.
    /// </summary>
    public static AnimHashContainer instance;
    public static AnimHashContainer Instance
    {
        get
        {
            // The first read builds the container, which runs the constructor and sets every hash
            // property below.
            if(instance == null)
            {
                instance = new AnimHashContainer();
            }

            return instance;
        }
    }

    public int ExitHash { get; private set; }
    public int AttackHash { get; private set; }
    public int RollingAttackHash { get; private set; }
    public int AttackMoveSetHash { get; private set; }
    public int IsAttackingHash { get; private set; }
    public int AttachSpeedHash { get; private set; }
    public int CastingSpeedHash { get; private set; }


    public int WeaponMagic_ChannelingHash { get; private set; }
    public int WeaponMagic_ChannelingFailedHash { get; private set; }
    public int WeaponMagic_IsUsingHash { get; private set; }

    public int DashAttackHash { get; private set; }
    public int DashCountHash { get; private set; }

    public int StuckHash { get; private set; }

    public int SweepHash { get; private set; }
    public int SweepNumHash { get; private set; }

    public int RecoilHash { get; private set; }

    public int UseScrollHash { get; private set; }
    public int ThrowHash { get; private set; }

    public int IsChargingHash { get; private set; }

    public int ParryHash { get; private set; }
    public int ParryNumHash { get; private set; }

    public int FuryNumHash { get; private set; }


    public int ChargeFireHash { get; private set; }

    public int GuardHash { get; private set; }
    public int IsBlockingHash { get; private set; }

    public int SkillAttackHash { get; private set; }

    public int Weapon_Axe_RageMode { get; private set; }
    public int Weapon_Axe_WhirlWind { get; private set; }
    
    /// <summary>
    /// The two maps are kept in step: whenever GetHash adds a name to stringToHash, it adds the
    /// matching hash to hashToString in the same call.
    /// </summary>
    private readonly Dictionary<string, int> stringToHash = new Dictionary<string, int>();
    private readonly Dictionary<int, string> hashToString = new Dictionary<int, string>();

    private AnimHashContainer()
    {
        // Each GetHash call both sets a property and records the name in both maps, so
        // FindStringFromHash can name these hashes later.
        ExitHash = GetHash("EXIT");
        AttackHash = GetHash("Attack");
        AttackMoveSetHash = GetHash("AttackMoveSet");
        IsAttackingHash = GetHash("IsAttacking");
        AttachSpeedHash = GetHash("AttackSpeed");
        CastingSpeedHash = GetHash("CastingSpeed");

        DashAttackHash = GetHash("DashAttack");
        DashCountHash = GetHash("DashCount");

        StuckHash = GetHash("Stuck");

        SweepHash = GetHash("Sweep");
        SweepNumHash = GetHash("SweepNum");

        RecoilHash = GetHash("Recoil");

        UseScrollHash = GetHash("UseScroll");
        ThrowHash = GetHash("Throw");

        ParryHash = GetHash("Parry");
        ParryNumHash = GetHash("ParryNum");

        FuryNumHash = GetHash("FuryNum");


        WeaponMagic_ChannelingHash = GetHash("WeaponMagic_Channeling");
        WeaponMagic_ChannelingFailedHash = GetHash("WeaponMagic_ChannelingFailed");
        WeaponMagic_IsUsingHash = GetHash("WeaponMagic_IsUsing");


        IsChargingHash = GetHash("IsCharging");
        ChargeFireHash = GetHash("ChargeFire");

        GuardHash = GetHash("Guard");
        IsBlockingHash = GetHash("IsBlocking");

        SkillAttackHash = GetHash("SkillAttack");

        RollingAttackHash = GetHash("RollingAttack");

        Weapon_Axe_RageMode = GetHash("IsRageMode");
        Weapon_Axe_WhirlWind = GetHash("IsWhirlWind");
    }

    /// <summary>
    /// Returns the cached hash when the name is known; otherwise it computes the hash once and
    /// stores it in both directions. If two different names produced the same hash, the second
    /// hashToString.Add would throw ArgumentException, because Dictionary.Add rejects duplicate
    /// keys. A null name throws from ContainsKey.
    /// </summary>
    public int GetHash(string state)
    {
        if(!stringToHash.ContainsKey(state))
        {
            stringToHash.Add(state, Animator.StringToHash(state));
            hashToString.Add(stringToHash[state], state);
        }

        return stringToHash[state];
    }

    public string FindStringFromHash(int hash)
    {
        // A hash that never passed through GetHash returns an empty string instead of throwing.
        if(!hashToString.ContainsKey(hash)) return "";
        return hashToString[hash];
    }
}

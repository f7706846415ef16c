/*
 * Spends MP when the charging charm fires for this charm's avatar, and summons one sword into a
 * random free slot of a ring around the player. The sword's damage scales with ice or fire damage
 * and with maximum MP above the default. Each update tick turns a shared angle, stores it
 * quantized in a SyncVar and ages each sword, while clients rebuild sword positions from that
 * synced angle every frame. When a sword's lifetime runs out it is launched outward along its slot
 * direction and its slot is freed. Slots are keyed 0 to swordCount-1 in two parallel dictionaries
 * that Awake fills.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;
using FMODUnity;
using FMOD.Studio;

public class Charm_IceSword : Charm_StatusInstance
{
    [Header("Ice Sword")]
    public int mpCost = 4;
    public float swordLifeTime = 4.0f;

    [Header("Damage")]
    public int damageRatio_IceElemental = 6;
    public int damageRatio_Mp = 50;
    public float angleSpeed = 300f;
    public float additionalAngleSpeed = 20f;

    [Header("Angle")]
    public float angle;
    /// <summary>
    /// Angle quantized to 0..65535 so it travels as two bytes; for example 90 degrees becomes 16383
    /// and decodes back to about 89.997.
    /// </summary>
    [SyncVar] public ushort angleClientSide;

    [Header("Attack")]
    public int swordCount = 6;
    public float swordPositionRadius = 1.5f;
    public float iceSwordOffset = 0.5f;

    [Header("Visual")]
    public IceSword iceSwordPrefab;

    public GameObject slashFxPrefab;
    public GameObject slashFx_FirePrefab;

    // Sound
    public EventReference slashSoundEvent;

    /// <summary>
    /// Slot index to live sword, or null when the slot is free; slot i sits at the ring angle plus
    /// i times 360/swordCount.
    /// </summary>
    private Dictionary<int, IceSword> iceSwords = new Dictionary<int, IceSword>();
    /// <summary>
    /// Seconds each occupied slot has existed, reset to zero whenever its slot is filled or
    /// emptied.
    /// </summary>
    private Dictionary<int, float> iceSwordLifeTimers = new Dictionary<int, float>();

    public override bool Weaved() { return true; }

    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset, bool showAllLevel, bool ignoreAvatarStatus)
    {
        if (avatar && !ignoreAvatarStatus)
        {
            bool isFire = avatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;

            int DEFAULT_MP = KeywordDatabase.GetConstValue("PLAYERDEFAULTMP", true);
            float multiplyingMp = avatar.MaxMp - DEFAULT_MP;
            multiplyingMp = Mathf.Max(multiplyingMp, 0);

            int icendamage = avatar.GetCustomStat(ECustomStat.IceDamage);
            int firedamage = avatar.GetCustomStat(ECustomStat.FireDamage);

            // Example: ice damage 10, ratio 6 and MP ratio 50, with MaxMp 50 above the default,
            // give 10 * 0.06 * 50 * 0.5 = 15; MaxMp at or below the default gives 0.
            float dmg = (isFire ? firedamage : icendamage) * (damageRatio_IceElemental * 0.01F) * multiplyingMp * (damageRatio_Mp * 0.01F);

            return new Loc.KeywordValue[]
            {
                new Loc.KeywordValue("ELEMENTALDAMAGE", isFire ? "<tag=FireDamage>" : "<tag=IceDamage>"),
                new Loc.KeywordValue("ICEDAMAGERATIO", damageRatio_IceElemental.ToString()),
                new Loc.KeywordValue("MPDAMAGERATIO", damageRatio_Mp.ToString()),
                new Loc.KeywordValue("FROST_MP", mpCost.ToString()),
                new Loc.KeywordValue("DAMAGE", $"{dmg}"),
            };
        }
        else
        {
            // With no avatar stats to read, a base of 20 is used, giving 1.2 with the default
            // ratio and no MP factor.
            float dmg = 20 * (damageRatio_IceElemental * 0.01F);

            return new Loc.KeywordValue[]
            {
                new Loc.KeywordValue("ELEMENTALDAMAGE", "<tag=IceDamage>"),
                new Loc.KeywordValue("ICEDAMAGERATIO", damageRatio_IceElemental.ToString()),
                new Loc.KeywordValue("MPDAMAGERATIO", damageRatio_Mp.ToString()),
                new Loc.KeywordValue("FROST_MP", mpCost.ToString()),
                new Loc.KeywordValue("DAMAGE", $"{dmg}"),
            };
        }
    }

    private void Awake()
    {
        OptionsBinding.Instance.OnOptionsChanged += OnOptionsChanged;
        ChargingCharm.OnFireGlobal += OnFireFrostRelicGlobal;

        // Pre-creates every slot so later index lookups always find the key; an empty slot holds
        // null.
        for (int i = 0; i < swordCount; i++)
        {
            iceSwordLifeTimers.Add(i, 0.0f);
            iceSwords.Add(i, null);
        }
    }

    private void OnDestroy()
    {
        if (OptionsBinding.Instance)
            OptionsBinding.Instance.OnOptionsChanged -= OnOptionsChanged;
        ChargingCharm.OnFireGlobal -= OnFireFrostRelicGlobal;

        // Collects live swords and clears both dictionaries before destroying them, so the slots
        // are already empty when DestroySword runs.
        List<IceSword> toDestroy = new List<IceSword>();
        foreach (var iceSword in iceSwords)
        {
            if (iceSword.Value == null)
                continue;
            toDestroy.Add(iceSword.Value);
        }

        iceSwords.Clear();
        iceSwordLifeTimers.Clear();

        for (int i = 0; i < toDestroy.Count; i++)
        {
            if (toDestroy[i] != null)
                toDestroy[i].DestroySword();
        }
    }

    private bool isSwordCreated = false;

    /// <summary>
    /// Hears every avatar's charging-charm fire but acts only for this charm's avatar;
    /// isSwordCreated allows one sword per update tick because OnUpdate resets it.
    /// </summary>
    private void OnFireFrostRelicGlobal(UnitAvatar usingAvatar)
    {
        if (usingAvatar == null || NetworkAvatar == null)
            return;
        if (usingAvatar != NetworkAvatar)
            return;

        if (isSwordCreated == true)
            return;

        // With too little MP nothing happens and no MP is spent.
        if (NetworkAvatar.MP >= mpCost)
        {
            isSwordCreated = true;
            NetworkAvatar.UseMp(mpCost);

            int DEFAULT_MP = KeywordDatabase.GetConstValue("PLAYERDEFAULTMP", true);
            float multiplyingMp = NetworkAvatar.MaxMp - DEFAULT_MP;
            multiplyingMp = Mathf.Max(multiplyingMp, 0);

            bool isFire = NetworkAvatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
            int icendamage = NetworkAvatar.GetCustomStat(ECustomStat.IceDamage);
            int firedamage = NetworkAvatar.GetCustomStat(ECustomStat.FireDamage);

            float damage = (isFire ? firedamage : icendamage) * (damageRatio_IceElemental * 0.01F) * multiplyingMp * (damageRatio_Mp * 0.01F);

            // Object bonuses compound: 15 with FROSTRELICDAMAGE 20 becomes 18, then MPSKILLDAMAGE
            // 10 makes it 19.8.
            int relicDamage_Object = NetworkAvatar.GetCustomStatUnsafe("FROSTRELICDAMAGE");
            damage += damage * relicDamage_Object / 100;

            int mpSkillDamage_Object = NetworkAvatar.GetCustomStatUnsafe("MPSKILLDAMAGE");
            damage += damage * (mpSkillDamage_Object * 0.01f);

            if (IsEffectEnabled)
            {
                // Only free slots are candidates, and shuffling picks one at random; when every
                // slot is taken no sword is created.
                var availableSwordIndices = new List<int>();
                for (int i = 0; i < iceSwords.Count; i++)
                {
                    if (iceSwords[i] == null)
                        availableSwordIndices.Add(i);
                }

                if (availableSwordIndices.Count > 0)
                {
                    availableSwordIndices.Shuffle();
                    RpcCreateSwords(availableSwordIndices[0], damage);
                }
            }
        }
    }

    [ClientRpc]
    private void RpcCreateSwords(int index, float damage)
    {
        // Decodes the synced angle so every client places the new sword at the same spot; the host
        // also adopts the quantized value so its own angle matches what clients see.
        float angle = angleClientSide * 360f / 65535f;

        if (isServer)
            this.angle = angle;

        // iceSwords.Count equals swordCount because Awake filled every slot; with 6 slots, slot 2
        // sits 120 degrees past the ring angle.
        float margin = 360f / iceSwords.Count;
        float swordAngle = angle + margin * index;

        IceSword iceSword = Instantiate(iceSwordPrefab);
        iceSword.transform.position = NetworkAvatar.transform.position + BratavexUtility.GetVector3FromAngle(swordAngle) * swordPositionRadius;

        bool isFire = NetworkAvatar.GetCustomStatUnsafe("FROSTRELICFLAME") > 0;
        iceSword.Initialize(this, isServer, damage, iceSwordOffset, isFire);

        iceSwords[index] = iceSword;
        iceSwordLifeTimers[index] = 0.0f;
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // Each point of CHARGINGCHARMAMPLIFY adds additionalAngleSpeed degrees per second; with 2
        // points the ring turns at 300 + 40 = 340 degrees per second.
        int acceleration = NetworkAvatar.GetCustomStatUnsafe("CHARGINGCHARMAMPLIFY");

        angle += Time.deltaTime * (angleSpeed + additionalAngleSpeed * acceleration);
        // Wrapping keeps the angle within the range the ushort encoding below expects.
        if (angle > 360.0f)
            angle -= 360.0f;

        angleClientSide = (ushort)(angle * 65535 / 360);

        foreach (var iceSword in iceSwords)
        {
            if (iceSword.Value == null)
                continue;

            int index = iceSword.Key;

            iceSwordLifeTimers[index] += Time.deltaTime;
            // A sword that reaches swordLifeTime is launched and its slot freed, making the slot
            // available to the next summon.
            if (iceSwordLifeTimers[index] >= swordLifeTime)
            {
                RpcActivateLastMove(index, angle);
            }
        }

        // Clearing the flag here lets the next fire event summon again after this tick.
        if (isSwordCreated == true)
            isSwordCreated = false;
    }

    [ClientRpc]
    private void RpcActivateLastMove(int index, float fireAngle)
    {
        float margin = 360f / swordCount;
        float swordAngle = fireAngle + margin * index;

        // Launches from the sword's current ring position, with the same vertical offset
        // Update_Client uses, along the outward slot direction, then frees the slot.
        iceSwords[index].ActivateLastMove(NetworkAvatar.transform.position + new Vector3(0f, iceSwordOffset) + BratavexUtility.GetVector3FromAngle(swordAngle) * swordPositionRadius, BratavexUtility.GetVector3FromAngle(swordAngle));

        iceSwordLifeTimers[index] = 0.0f;
        iceSwords[index] = null;
    }

    protected override void Update_Client()
    {
        base.Update_Client();

        if (IsEffectEnabled == false)
            return;

        if (NetworkAvatar)
        {
            // Positions are recomputed every frame from the synced angle, so all clients draw the
            // ring from the same value.
            float angle = angleClientSide * 360f / 65535f;

            if (isServer)
                this.angle = angle;

            float angleMargin = 360f / swordCount;
            foreach (var iceSword in iceSwords)
            {
                if (iceSword.Value == null)
                    continue;

                IceSword target = iceSword.Value;
                int index = iceSword.Key;

                float swordAngle = angle + angleMargin * index;

                target.transform.position = NetworkAvatar.transform.position + new Vector3(0f, iceSwordOffset) + BratavexUtility.GetVector3FromAngle(swordAngle) * swordPositionRadius;

                // The fire look is re-applied every frame, so live swords switch when
                // FROSTRELICFLAME changes.
                int isFire = NetworkAvatar.GetCustomStatUnsafe("FROSTRELICFLAME");
                target.SetFireSword(isFire > 0);
            }
        }
    }

    protected override void OnEnabledEffect()
    {
        base.OnEnabledEffect();
    }

    protected override void OnDisabledEffect()
    {
        base.OnDisabledEffect();

        // Disabling the effect removes the swords on every client.
        RpcClearSwords();
    }

    [ClientRpc]
    public void RpcClearSwords()
    {
        List<IceSword> toDestroy = new List<IceSword>();
        foreach (var iceSword in iceSwords)
        {
            if (iceSword.Value == null)
                continue;
            toDestroy.Add(iceSword.Value);
        }

        for (int i = 0; i < toDestroy.Count; i++)
        {
            if (toDestroy[i] != null)
                toDestroy[i].DestroySword();
        }
        // Marks every slot free and resets its timer, including slots whose swords were already
        // gone.
        for (int i = 0; i < swordCount; i++)
        {
            iceSwords[i] = null;
            iceSwordLifeTimers[i] = 0f;
        }
    }

    private void OnOptionsChanged()
    {
        // Swords get a transparency mode based on whether the avatar is a PlayerAvatar and whether
        // this client owns the charm.
        bool isWorld = NetworkAvatar is PlayerAvatar;

        foreach (var iceSword in iceSwords)
        {
            if (iceSword.Value == null)
                continue;

            int localown = base.isOwned ? 1 : 0;
            iceSword.Value.SetTransparentOnMultiplayer(isWorld, localown);
        }
    }

    /// <summary>
    /// Entry point for a sword hit; broadcasts the hit effect to every client.
    /// </summary>
    public void RequestHitSword(Vector3 point, int material, bool isFireSword)
    {
        RpcHitSword(point, material, isFireSword);
    }

    [ClientRpc]
    private void RpcHitSword(Vector3 point, int material, bool isFireSword)
    {
        // Pooled slash effect with a random roll, so repeated hits don't look identical.
        Effect effect = SpriteFx.Pool.Spawn(isFireSword ? slashFx_FirePrefab : slashFxPrefab, point, null);
        effect.SetRotation(new Vector3(0.0f, 0.0f, Random.Range(0, 360)));

        if (!slashSoundEvent.IsNull)
        {
            // One-shot FMOD event that carries the material id as its Material parameter;
            // releasing right after start lets FMOD free it once it finishes.
            EventInstance instance = RuntimeManager.CreateInstance(slashSoundEvent);
            instance.setParameterByName("Material", (float)material);
            instance.set3DAttributes(point.To3DAttributes());
            instance.start();
            instance.release();
        }
    }
}

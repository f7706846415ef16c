using Mirror;
using Mirror.RemoteCalls;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Token: 0x020002D6 RID: 726
public class GolemTotem : BreakableProp
{
    // Token: 0x06001464 RID: 5220 RVA: 0x00063132 File Offset: 0x00061332
    protected override void Start()
    {
        base.Start();
        // This runs after base.Start so the 0.2 s value replaces whatever the base sets.
        this.destroyTimer.time = 0.2f;
    }

    // Token: 0x06001465 RID: 5221 RVA: 0x00063148 File Offset: 0x00061348
    protected override void Update()
    {
        base.Update();
        if (this.isFiring)
        {
            // Entered in the frame fireWaitingTimer comes due; isFiringEnd is set first, so this block
            // is not entered again.
            if (!this.isFiringEnd && this.fireWaitingTimer.Update(Time.deltaTime))
            {
                this.isFiringEnd = true;
                // Runs on every peer, so the totem body, spark and shadow vanish everywhere, while
                // bullets and damage stay with the server.
                this.TopdownActor.bodyRenderer.color = Color.clear;
                this.sparkRenderer.color = Color.clear;
                // Forcing Ratio to 1 makes the delay timer due below, so the first volley goes out
                // this same frame without the 0.3 s wait.
                this.bulletFireDelayTimer.Ratio = 1f;
                this.TopdownActor.InactiveShadow();
                if (base.isServer)
                {
                    this.RpcCreateBreakFx();
                }
            }
            this.overlaySprite.ratio = (this.fireWaitingTimer.Check() ? 0f : this.fireWaitingTimer.Ratio);
        }
        // The volleys follow, one each bulletFireDelayTimer, until the last breaks the totem.
        if (this.isFiringEnd && base.isServer)
        {
            if (this.bulletFireCounter < this.bulletFireCount && this.bulletFireDelayTimer.Update(Time.deltaTime))
            {
                // The volleys are spread evenly. With 8 bullets they are 45° apart, and volley
                // 0 starts at 0°. Volley 1 is offset by half a step, so it starts at 22.5°. A
                // bulletCount of 0 makes the step infinite, but the loop then never runs.
                float angleStep = 360f / (float)this.bulletCount;
                for (int i = 0; i < this.bulletCount; i++)
                {
                    Vector3 direction = BratavexUtility.GetVector3FromAngle(angleStep * (float)i + angleStep * 0.5f * (float)this.bulletFireCounter);
                    Bullet bullet = Bullet.Pool.Spawn(this.bulletPrefab, base.transform.position, false, EDamageFromType.DirectAttack, null, this.damage, 0, 0f, this.owner, this.owner.GetHostileFactionLayers(EDamageFromType.DirectAttack), this.fireHeight, base.transform.position, base.transform.position + direction, null, null, 0f, EDamageElementalType.Physical, true);
                    // Without this, the bullets could hit the totem they spawn inside.
                    bullet.ignored.Add(this);
                }
                this.bulletFireCounter++;
                // The counter is incremented before this check, so the damage below passes
                // ApplyDamage's bulletFireCounter >= bulletFireCount test.
                if (this.bulletFireCounter == this.bulletFireCount)
                {
                    // A null origin can never match owner, so this 999 damage is not rejected
                    // as the owner's own hit; the Fall type shows no damage number.
                    DamageInstance damage = DamageInstance.GetDamage(null, null, base.transform.position, uint.MaxValue, 999f, EDamageType.Fall, EDamageFromType.DirectAttack, UnityEngine.Random.insideUnitCircle, GameData.StaggerLevel.Medium, 18f);
                    this.ApplyDamage(damage);
                }
            }
        }
    }

    // Token: 0x06001466 RID: 5222 RVA: 0x00063344 File Offset: 0x00061544
    [ClientRpc]
    public void RpcCreateBreakFx()
    {
        NetworkWriterPooled writer = NetworkWriterPool.Get();
        SendRPCInternal("System.Void GolemTotem::RpcCreateBreakFx()", 334802590, writer, 0, true);
        NetworkWriterPool.Return(writer);
    }

    /// <summary>
    /// Call once per totem: each call adds another OnBreak handler and another onTotemBreak
    /// subscriber, so repeats report a break more than once. owner must not be null, because Update
    /// reads its hostile layers.
    /// </summary>
    public void Initialize(UnitAvatar owner, float damage, Action<BreakableProp> action)
    {
        this.owner = owner;
        this.damage = damage;
        this.onTotemBreak += action;
        this.OnBreak += this.OnTotemBreak;
        List<FSMTransitionMetadata> list = new List<FSMTransitionMetadata>();
        // Both animators get the same list, so the body and the spark step IDLE → IDLE_2 → IDLE_3
        // together, once per level-up.
        list.Add(new FSMTransitionMetadata("IDLE", "IDLE_2", new FSMTransitionCriteria(() => this.levelUpTrigger.IsTriggered()), false));
        list.Add(new FSMTransitionMetadata("IDLE_2", "IDLE_3", new FSMTransitionCriteria(() => this.levelUpTrigger.IsTriggered()), false));
        this.sparkAnimator.SetTransition(list);
        this.TopdownActor.animator.SetTransition(list);
    }

    // Token: 0x06001468 RID: 5224 RVA: 0x00063384 File Offset: 0x00061584
    private void OnTotemBreak(BreakableProp prop)
    {
        // This is null if Initialize was never called or BreakForce cleared it. The callback
        // receives this totem, not the prop argument.
        Action<BreakableProp> action = this.onTotemBreak;
        if (action == null)
        {
            return;
        }
        action(this);
    }

    public override void BreakForce()
    {
        // Clearing the callback before the base break means a forced break is not reported through
        // onTotemBreak.
        this.onTotemBreak = null;
        base.BreakForce();
    }

    // Token: 0x0600146A RID: 5226 RVA: 0x0006339C File Offset: 0x0006159C
    public void PatternCount(bool ignoreCount = false)
    {
        // Only the server counts patterns, and calls after firing has begun are ignored.
        if (!base.isServer)
        {
            return;
        }
        if (this.isFiring)
        {
            return;
        }
        this.bulletFirePatternCounter++;
        this.RpcCreateLevelupFx();
        // With the default count of 3, the first two calls schedule a level-up (IDLE_2, then
        // IDLE_3), and the third starts firing. ignoreCount starts firing on any call.
        if (this.bulletFirePatternCounter >= this.bulletFirePatternCount | ignoreCount)
        {
            // ignoreCount also marks fireWaitingTimer as due on every peer, which skips the 1 s
            // wait before the burst.
            this.RpcTurnOnFiring(ignoreCount);
            this.TurnOffHPBar();
            return;
        }
        // The level-up animation trails the level-up fx by 0.2 s; the coroutine stops if this
        // object is disabled first.
        base.StartCoroutine(this.LevelUpCoroutine());
    }

    // Token: 0x0600146B RID: 5227 RVA: 0x000633FC File Offset: 0x000615FC
    [ClientRpc]
    public void RpcTurnOnFiring(bool ignoreCount)
    {
        NetworkWriterPooled writer = NetworkWriterPool.Get();
        writer.WriteBool(ignoreCount);
        this.SendRPCInternal("System.Void GolemTotem::RpcTurnOnFiring(System.Boolean)", -1280198961, writer, 0, true);
        NetworkWriterPool.Return(writer);
    }

    // Token: 0x0600146C RID: 5228 RVA: 0x00063438 File Offset: 0x00061638
    [ClientRpc]
    public void RpcCreateLevelupFx()
    {
        NetworkWriterPooled writer = NetworkWriterPool.Get();
        this.SendRPCInternal("System.Void GolemTotem::RpcCreateLevelupFx()", -1164317214, writer, 0, true);
        NetworkWriterPool.Return(writer);
    }

    // Token: 0x0600146D RID: 5229 RVA: 0x00063478 File Offset: 0x00061678
    private IEnumerator LevelUpCoroutine()
    {
        yield return new WaitForSeconds(0.2f);
        this.RpcLevelUp();
        yield break;
    }

    // Token: 0x0600146E RID: 5230 RVA: 0x00063488 File Offset: 0x00061688
    [ClientRpc]
    public void RpcLevelUp()
    {
        NetworkWriterPooled writer = NetworkWriterPool.Get();
        SendRPCInternal("System.Void GolemTotem::RpcLevelUp()", -1739548868, writer, 0, true);
        NetworkWriterPool.Return(writer);
    }

    // Token: 0x0600146F RID: 5231 RVA: 0x000634C8 File Offset: 0x000616C8
    public override EApplyDamageResult ApplyDamage(DamageInstance instance)
    {
        // The owner can never damage its own totem.
        if (instance.origin == this.owner)
        {
            return EApplyDamageResult.Fail_Absolute;
        }
        // Between the start of firing and the last volley, all damage is refused.
        if (!this.isFiring || this.bulletFireCounter >= this.bulletFireCount)
        {
            EApplyDamageResult result = base.ApplyDamage(instance);
            // Elemental-effect and Fall damage show no number, and neither do failed hits.
            if (instance.damageType != EDamageType.ElementalEffectDamage && instance.damageType != EDamageType.Fall && result == EApplyDamageResult.Success && instance.origin != this.owner)
            {
                this.RpcOnApplyDamage(instance.damageResult, instance.direction, instance.isCriticalAttack, instance.useCustomColor, instance.color);
            }
            return result;
        }
        return EApplyDamageResult.Fail_Absolute;
    }

    // Token: 0x06001470 RID: 5232 RVA: 0x00063550 File Offset: 0x00061750
    [ClientRpc]
    protected override void RpcBreak()
    {
        NetworkWriterPooled writer = NetworkWriterPool.Get();
        SendRPCInternal("System.Void GolemTotem::RpcBreak()", -2019068776, writer, 0, true);
        NetworkWriterPool.Return(writer);
    }

    // Token: 0x06001471 RID: 5233 RVA: 0x00063590 File Offset: 0x00061790
    [ClientRpc]
    public void RpcOnApplyDamage(int damageResult, Vector3 direction, bool isCritical, bool useCustomColor, Color customColor)
    {
        NetworkWriterPooled writer = NetworkWriterPool.Get();
        // InvokeUserCode_RpcOnApplyDamage reads these back in this exact order: int, Vector3,
        // bool, bool, Color. Change both sides together.
        writer.WriteInt(damageResult);
        writer.WriteVector3(direction);
        writer.WriteBool(isCritical);
        writer.WriteBool(useCustomColor);
        writer.WriteColor(customColor);
        SendRPCInternal("System.Void GolemTotem::RpcOnApplyDamage(System.Int32,UnityEngine.Vector3,System.Boolean,System.Boolean,UnityEngine.Color)", -1271394097, writer, 0, true);
        NetworkWriterPool.Return(writer);
    }

    // Token: 0x06001473 RID: 5235 RVA: 0x00063621 File Offset: 0x00061821
    public override bool Weaved()
    {
        return true;
    }

    // Token: 0x0600145C RID: 5212 RVA: 0x00062CEA File Offset: 0x00060EEA
    protected void UserCode_RpcCreateBreakFx()
    {
        this.fireSoundEvent.Play();
        SpriteFx.Pool.Spawn(this.breakFxPrefab, base.transform.position + Vector3.down * 0.0001f, null);
        // Cleared after spawning, so only the first call of this RPC spawns the break fx prefab.
        this.breakFxPrefab = null;
    }

    // Token: 0x0600145D RID: 5213 RVA: 0x00063128 File Offset: 0x00061328
    protected static void InvokeUserCode_RpcCreateBreakFx(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcCreateBreakFx called on server.");
            return;
        }
        ((GolemTotem)obj).UserCode_RpcCreateBreakFx();
    }

    // Token: 0x0600145E RID: 5214 RVA: 0x00062D2A File Offset: 0x00060F2A
    protected void UserCode_RpcTurnOnFiring__Boolean(bool ignoreCount)
    {
        if (ignoreCount)
        {
            // The burst then starts on the next Update, without the 1 s wait.
            this.fireWaitingTimer.Ratio = 1f;
        }
        // Set on every peer so that Update's firing block runs on both clients and the server.
        this.isFiring = true;
    }

    // Token: 0x0600145F RID: 5215 RVA: 0x0006313A File Offset: 0x0006133A
    protected static void InvokeUserCode_RpcTurnOnFiring__Boolean(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcTurnOnFiring called on server.");
            return;
        }
        ((GolemTotem)obj).UserCode_RpcTurnOnFiring__Boolean(reader.ReadBool());
    }

    // Token: 0x06001460 RID: 5216 RVA: 0x00062D45 File Offset: 0x00060F45
    protected void UserCode_RpcCreateLevelupFx()
    {
        SpriteFx.Pool.Spawn(this.levelUpFxPrefab, base.transform.position + Vector3.down * 0.0001f, null);
    }

    // Token: 0x06001461 RID: 5217 RVA: 0x00063161 File Offset: 0x00061361
    protected static void InvokeUserCode_RpcCreateLevelupFx(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcCreateLevelupFx called on server.");
            return;
        }
        ((GolemTotem)obj).UserCode_RpcCreateLevelupFx();
    }

    // Token: 0x06001462 RID: 5218 RVA: 0x00062D85 File Offset: 0x00060F85
    protected void UserCode_RpcLevelUp()
    {
        // Each level-up advances both animators by one state, through the transitions set in
        // Initialize.
        this.levelUpTrigger.SetValue(true);
    }

    // Token: 0x06001463 RID: 5219 RVA: 0x00063187 File Offset: 0x00061387
    protected static void InvokeUserCode_RpcLevelUp(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcLevelUp called on server.");
            return;
        }
        ((GolemTotem)obj).UserCode_RpcLevelUp();
    }

    // Token: 0x06001467 RID: 5223 RVA: 0x00062E45 File Offset: 0x00061045
    protected override void UserCode_RpcBreak()
    {
        // Base break handling runs first; after it the shadow, sprite and spark are hidden.
        base.UserCode_RpcBreak();
        this.TopdownActor.InactiveShadow();
        this.spriteRenderer.color = Color.clear;
        this.sparkRenderer.color = Color.clear;
    }

    // Token: 0x06001469 RID: 5225 RVA: 0x00063378 File Offset: 0x00061578
    protected static void InvokeUserCode_RpcBreak(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcBreak called on server.");
            return;
        }
        ((GolemTotem)obj).UserCode_RpcBreak();
    }

    // Token: 0x06001472 RID: 5234 RVA: 0x000635C8 File Offset: 0x000617C8
    protected void UserCode_RpcOnApplyDamage__Int32__Vector3__Boolean__Boolean__Color(int damageResult, Vector3 direction, bool isCritical, bool useCustomColor, Color customColor)
    {
        // No damage number is shown while the UI is hidden.
        if (UIManager.Instance.IsHidden)
        {
            return;
        }
        UI_DamageParticle ui_DamageParticle = UIManager.Pool.Spawn<UI_DamageParticle>(base.transform.position);
        // Critical hits are yellow and others white; a custom color overrides both.
        Color color = isCritical ? Color.yellow : Color.white;
        if (useCustomColor)
        {
            color = customColor;
        }
        ui_DamageParticle.SetDamage(damageResult.ToString(), color);
    }

    // Token: 0x06001474 RID: 5236 RVA: 0x00063628 File Offset: 0x00061828
    protected static void InvokeUserCode_RpcOnApplyDamage__Int32__Vector3__Boolean__Boolean__Color(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcOnApplyDamage called on server.");
            return;
        }
        ((GolemTotem)obj).UserCode_RpcOnApplyDamage__Int32__Vector3__Boolean__Boolean__Color(reader.ReadInt(), reader.ReadVector3(), reader.ReadBool(), reader.ReadBool(), reader.ReadColor());
    }

    // Token: 0x06001475 RID: 5237 RVA: 0x00063668 File Offset: 0x00061868
    static GolemTotem()
    {
        // Each name must match the string its Rpc method sends, including the parameter list.
        RemoteProcedureCalls.RegisterRpc(typeof(GolemTotem), "System.Void GolemTotem::RpcCreateBreakFx()", new RemoteCallDelegate(InvokeUserCode_RpcCreateBreakFx));
        RemoteProcedureCalls.RegisterRpc(typeof(GolemTotem), "System.Void GolemTotem::RpcTurnOnFiring(System.Boolean)", new RemoteCallDelegate(InvokeUserCode_RpcTurnOnFiring__Boolean));
        RemoteProcedureCalls.RegisterRpc(typeof(GolemTotem), "System.Void GolemTotem::RpcCreateLevelupFx()", new RemoteCallDelegate(InvokeUserCode_RpcCreateLevelupFx));
        RemoteProcedureCalls.RegisterRpc(typeof(GolemTotem), "System.Void GolemTotem::RpcLevelUp()", new RemoteCallDelegate(InvokeUserCode_RpcLevelUp));
        RemoteProcedureCalls.RegisterRpc(typeof(GolemTotem), "System.Void GolemTotem::RpcBreak()", new RemoteCallDelegate(InvokeUserCode_RpcBreak));
        RemoteProcedureCalls.RegisterRpc(typeof(GolemTotem), "System.Void GolemTotem::RpcOnApplyDamage(System.Int32,UnityEngine.Vector3,System.Boolean,System.Boolean,UnityEngine.Color)", new RemoteCallDelegate(InvokeUserCode_RpcOnApplyDamage__Int32__Vector3__Boolean__Boolean__Color));
    }

    // Token: 0x04000FC4 RID: 4036
    private const string HitFxId = "CommonHitFx";

    // Token: 0x04000FC5 RID: 4037
    public CommonOverlaySprite overlaySprite;

    // Token: 0x04000FC6 RID: 4038
    public Animator2D_Basic sparkAnimator;

    // Token: 0x04000FC7 RID: 4039
    public SpriteRenderer sparkRenderer;

    // Token: 0x04000FC8 RID: 4040
    public SpriteRenderer spriteRenderer;

    // Token: 0x04000FC9 RID: 4041
    private Trigger levelUpTrigger = new Trigger(false);

    // Token: 0x04000FCA RID: 4042
    public float fireHeight = 0.25f;

    // Token: 0x04000FCB RID: 4043
    public float damage = 10f;

    // Token: 0x04000FCC RID: 4044
    public int bulletCount = 8;

    // Token: 0x04000FCD RID: 4045
    public int bulletFireCount = 2;

    // Token: 0x04000FCE RID: 4046
    public Timer fireWaitingTimer = new Timer(1f, false, false);

    // Token: 0x04000FCF RID: 4047
    public Timer bulletFireDelayTimer = new Timer(0.3f, false, false);

    // Token: 0x04000FD0 RID: 4048
    [Header("LevelUpFX")]
    public GameObject levelUpFxPrefab;

    // Token: 0x04000FD1 RID: 4049
    [Header("Bullet")]
    public FMODUnity.StudioEventEmitter fireSoundEvent;

    // Token: 0x04000FD2 RID: 4050
    public GameObject bulletPrefab;

    // Token: 0x04000FD3 RID: 4051
    private int bulletFireCounter;

    // Token: 0x04000FD4 RID: 4052
    [Header("Pattern Count")]
    public int bulletFirePatternCount = 3;

    // Token: 0x04000FD5 RID: 4053
    private int bulletFirePatternCounter;

    // Token: 0x04000FD6 RID: 4054
    private bool isFiring;

    // Token: 0x04000FD7 RID: 4055
    private bool isFiringEnd;

    // Token: 0x04000FD8 RID: 4056
    private UnitAvatar owner;

    // Token: 0x04000FD9 RID: 4057
    private Action<BreakableProp> onTotemBreak;
}

using FMODUnity;
using Mirror;
using Mirror.RemoteCalls;
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

// Token: 0x02000286 RID: 646
public class FireTrap : NetworkBehaviour, IXml
{
    // Token: 0x04000E4F RID: 3663
    public StudioEventEmitter startAttackSoundEvent;

    // Token: 0x04000E50 RID: 3664
    public StudioEventEmitter fireSoundEvent;

    // Token: 0x04000E52 RID: 3666
    public bool teleportForTutorial;

    // Token: 0x04000E53 RID: 3667
    public Timer fireTimer = new Timer(1.5f, false, false);

    // Token: 0x04000E54 RID: 3668
    private Trigger attackAnimationTrigger = new Trigger(false);

    // Token: 0x04000E55 RID: 3669
    public bool enableRandomInterval;

    // Token: 0x04000E56 RID: 3670
    private bool isAttacking;

    // Token: 0x04000E57 RID: 3671
    private TopdownActorRenderingMetadata topdownActor;

    // Token: 0x04000E58 RID: 3672
    [Header("Fx")]
    public GameObject fireBeginFxPrefab;

    // Token: 0x04000E59 RID: 3673
    public GameObject fireFxPrefab;

    // Token: 0x04000E5A RID: 3674
    public Transform fxPoint;

    // Token: 0x04000E5B RID: 3675
    [Header("Bullet")]
    public GameObject bulletPrefab;

    // Token: 0x04000E5C RID: 3676
    public float damage = 20f;

    // Token: 0x04000E5D RID: 3677
    public int staggeringLevel = 1;

    // Token: 0x04000E5E RID: 3678
    public Vector3 firePoint = new Vector3(-0.6f, 0f);

    // Token: 0x04000E5F RID: 3679
    public Vector3 fireDirection = new Vector3(-1.2f, 0f);

    // Token: 0x060012BD RID: 4797 RVA: 0x0005B21A File Offset: 0x0005941A
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.magenta;
        // Both ends come from the same firePoint and fireDirection the server bullet uses in
        // FireBulletAnimation, so the arrow shows the real shot path.
        GizmosExtensions.DrawArrowLine(base.transform.position + firePoint, base.transform.position + firePoint + fireDirection);
    }

    // Token: 0x060012BE RID: 4798 RVA: 0x0005B251 File Offset: 0x00059451
    private void Awake()
    {
        // Start reads topdownActor.animator with no null check on topdownActor, so this component
        // must sit on the same GameObject.
        topdownActor = GetComponent<TopdownActorRenderingMetadata>();
    }

    // Token: 0x060012BF RID: 4799 RVA: 0x0005B260 File Offset: 0x00059460
    private void Start()
    {
        // Without an animator no transitions are set up; UserCode_RpcAttack then fires at once
        // instead of waiting for EndAttackAnimation.
        if (topdownActor.animator)
        {
            List<FSMTransitionMetadata> list = new List<FSMTransitionMetadata>();
            // ATTACK is entered only through attackAnimationTrigger, which UserCode_RpcAttack
            // sets.
            list.Add(new FSMTransitionMetadata("IDLE", "ATTACK", new FSMTransitionCriteria(attackAnimationTrigger.IsTriggered), false));
            // The way back to IDLE has no condition of its own, unlike the entry.
            list.Add(new FSMTransitionMetadata("ATTACK", "IDLE", new FSMTransitionCriteria(() => true), true));
            topdownActor.animator.SetTransition(list);
        }
    }

    // Token: 0x060012C0 RID: 4800 RVA: 0x0005B2C8 File Offset: 0x000594C8
    [ServerCallback]
    private void Update()
    {
        // The fire cadence is decided only on the server; clients act only on RpcAttack.
        if (!NetworkServer.active)
        {
            return;
        }
        // Because of short-circuiting, fireTimer is not advanced during an attack or in peace
        // mode, so the countdown pauses rather than resets.
        if (!isAttacking && !CombatManager.Instance.PeaceMode && fireTimer.Update(Time.deltaTime))
        {
            RpcAttack();
            if (enableRandomInterval)
            {
                // Ratio 1 makes a timer due at once (GolemTotem relies on this), so a start ratio
                // of 0 to 0.2 shortens the next 1.5 s wait to between 1.2 and 1.5 s.
                fireTimer.Ratio = UnityEngine.Random.Range(0f, 0.2f);
            }
        }
    }

    // Token: 0x060012C1 RID: 4801 RVA: 0x0005B320 File Offset: 0x00059520
    [ClientRpc]
    public void RpcAttack()
    {
        NetworkWriterPooled writer = NetworkWriterPool.Get();
        // The name string and hash must match the pair registered in the static constructor, or
        // clients cannot dispatch the call.
        SendRPCInternal("System.Void FireTrap::RpcAttack()", -986677047, writer, 0, true);
        NetworkWriterPool.Return(writer);
    }

    // Token: 0x060012C3 RID: 4803 RVA: 0x0005B360 File Offset: 0x00059560
    public XElement Export()
    {
        XElement xelement = new XElement("fireTrap");
        // Only x and y are stored; the Vector2 cast drops z, and Import brings it back as 0.
        xelement.Add(new XElement("firePoint", BratavexUtility.Vector2ToString((Vector2)firePoint) ?? ""));
        xelement.Add(new XElement("fireDirection", BratavexUtility.Vector2ToString((Vector2)fireDirection) ?? ""));
        return xelement;
    }

    // Token: 0x060012C4 RID: 4804 RVA: 0x0005B3C0 File Offset: 0x000595C0
    public void Import(XElement element)
    {
        // A missing fireTrap element, or a missing child, leaves the current value untouched.
        XElement xelement = element.Element("fireTrap");
        if (xelement != null)
        {
            XElement xelement2 = xelement.Element("firePoint");
            if (xelement2 != null)
            {
                firePoint = (Vector3)BratavexUtility.ParseToVector2(xelement2.Value);
            }
            XElement xelement3 = xelement.Element("fireDirection");
            if (xelement3 != null)
            {
                fireDirection = (Vector3)BratavexUtility.ParseToVector2(xelement3.Value);
            }
        }
    }

    // Token: 0x060012C5 RID: 4805 RVA: 0x0005B414 File Offset: 0x00059614
    public void FireBulletAnimation()
    {
        // Sound and fx play on every peer that runs this; only the bullet is limited to the
        // server.
        if (fireSoundEvent)
        {
            fireSoundEvent.Play();
        }
        if (fireFxPrefab)
        {
            // fxPoint must be assigned whenever fireFxPrefab is set.
            SpriteFx.Pool.Spawn(fireFxPrefab, fxPoint.position, null);
        }
        // Only the server spawns the damaging bullet, so each shot does damage once.
        if (isServer)
        {
            Vector3 position = base.transform.position + firePoint;
            // The owner argument is null here, unlike in GolemTotem, where it receives the totem's
            // owner.
            Bullet bullet = Bullet.Pool.Spawn(bulletPrefab, position, false, EDamageFromType.Trap, null, damage, staggeringLevel, 4f, null, uint.MaxValue, 0.1f, position, position + fireDirection, null, null, 0f, EDamageElementalType.Physical, true);
            // With no owner, this flag is what lets the trap bullet still hit.
            bullet.canAttackEvenIfOwnerIsNull = true;
        }
    }

    // Token: 0x060012C6 RID: 4806 RVA: 0x0005B49D File Offset: 0x0005969D
    public void EndAttackAnimation()
    {
        // The attack ends only through the server's RpcEndAttack; until it arrives, isAttacking
        // stays true and further RpcAttack calls are dropped.
        if (isServer)
        {
            RpcEndAttack();
        }
    }

    // Token: 0x060012C7 RID: 4807 RVA: 0x0005B4B0 File Offset: 0x000596B0
    [ClientRpc]
    private void RpcEndAttack()
    {
        NetworkWriterPooled writer = NetworkWriterPool.Get();
        SendRPCInternal("System.Void FireTrap::RpcEndAttack()", -1041660828, writer, 0, true);
        NetworkWriterPool.Return(writer);
    }

    // Token: 0x060012C8 RID: 4808 RVA: 0x0005B4F0 File Offset: 0x000596F0
    public override bool Weaved()
    {
        return true;
    }

    // Token: 0x060012BA RID: 4794 RVA: 0x00059E44 File Offset: 0x00058044
    protected void UserCode_RpcAttack()
    {
        // A second RpcAttack during an animated attack is ignored, not queued.
        if (isAttacking)
        {
            return;
        }
        // Only the animated path sets isAttacking; it is cleared again by RpcEndAttack.
        if (topdownActor.animator)
        {
            isAttacking = true;
            attackAnimationTrigger.SetValue(true);
        }
        else
        {
            // The path without an animator fires at once and never marks the trap as attacking.
            FireBulletAnimation();
        }
        if (fireBeginFxPrefab)
        {
            SpriteFx.Pool.Spawn(fireBeginFxPrefab, fxPoint.position, null);
        }
        if (startAttackSoundEvent)
        {
            startAttackSoundEvent.Play();
        }
    }

    // Token: 0x060012BB RID: 4795 RVA: 0x0005B2B8 File Offset: 0x000594B8
    protected static void InvokeUserCode_RpcAttack(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
    {
        // The body runs only where a client is active; a server with no client just logs the
        // error.
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcAttack called on server.");
            return;
        }
        ((FireTrap)obj).UserCode_RpcAttack();
    }

    // Token: 0x060012C9 RID: 4809 RVA: 0x0005B4E3 File Offset: 0x000596E3
    protected void UserCode_RpcEndAttack()
    {
        isAttacking = false;
    }

    // Token: 0x060012CA RID: 4810 RVA: 0x0005B4EC File Offset: 0x000596EC
    protected static void InvokeUserCode_RpcEndAttack(NetworkBehaviour obj, NetworkReader reader, NetworkConnectionToClient senderConnection)
    {
        if (!NetworkClient.active)
        {
            Debug.LogError("RPC RpcEndAttack called on server.");
            return;
        }
        ((FireTrap)obj).UserCode_RpcEndAttack();
    }

    // Token: 0x060012B8 RID: 4792 RVA: 0x0005B98B File Offset: 0x00059B8B
    static FireTrap()
    {
        // These names must equal the strings passed to SendRPCInternal above.
        RemoteProcedureCalls.RegisterRpc(typeof(FireTrap), "System.Void FireTrap::RpcAttack()", InvokeUserCode_RpcAttack);
        RemoteProcedureCalls.RegisterRpc(typeof(FireTrap), "System.Void FireTrap::RpcEndAttack()", InvokeUserCode_RpcEndAttack);
    }
}

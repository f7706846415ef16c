/*
 * Implements one end of a pair of breakable rifts that teleport players. Connect copies the
 * partner's exit point into targetPosition and sets the isConnected SyncVar, whose hook shows the
 * side-specific effects on each client; passageDir decides which side opens at once and which must
 * be broken first. Once linked, only player hits count, each as 1. Breaking runs the server
 * callback given to Connect and, on clients, opens the origin side; interacting then fades the
 * screen and requests a move to targetPosition.
 */
using System;
using System.Xml.Linq;
using UnityEngine;
using Mirror;

public class BreakableProp_HiddenPortal : BreakableProp, IHiddenPortal, IXml
{
    [Header("Hidden Portal"), SyncVar] public HiddenPortalSide passageDir;
    [SyncVar] public Vector2 targetPosition;
    public GameObject activePortalFxPrefab;

    [SyncVar(hook = nameof(OnIsConnectedChanged))]
    public bool isConnected = false;
    public bool NetworkisConnected { get => isConnected; set { bool old = isConnected; isConnected = value; if (old != value) OnIsConnectedChanged(old, value); } }
    /// <summary>
    /// Exit point that partner portals send players to, relative to this transform; drawn as the
    /// red gizmo sphere.
    /// </summary>
    public Vector2 portalOffset = Vector2.zero;

    public HiddenPortalSide PassageDir => passageDir;
    /// <summary>
    /// Server-side callbacks collected by Connect; each Connect call adds another subscription.
    /// </summary>
    Action onBreak;

    public Interactable interactable;
    public FMODUnity.StudioEventEmitter enterSound;
    public GameObject portalConnectedFxObject;
    public GameObject openPortalFxObject;

    protected override void OnDrawGizmos()
    {
        base.OnDrawGizmos();
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position + (Vector3)portalOffset, 0.33f);
    }

    public Vector2 GetExitPosition()
    {
        return transform.position + (Vector3)portalOffset;
    }

    /// <summary>
    /// Every hit is clamped to 1, so a 1-damage hit and a 500-damage hit count the same.
    /// </summary>
    public override float GetClampedDamage(float inputDamage)
    {
        return 1f;
    }

    /// <summary>
    /// Unlinked rifts take damage from anything; once linked, only damage whose origin is a
    /// PlayerAvatar is accepted, and a null origin fails the type check.
    /// </summary>
    public override bool CheckCustomCondition(DamageInstance instance)
    {
        if (!isConnected)
            return true;

        if (instance.origin != null && instance.origin is PlayerAvatar)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// The partner's exit position is copied once here, so the partner must already be placed.
    /// </summary>
    public void Connect(IHiddenPortal other, Action onBreak = null)
    {
        targetPosition = other.GetExitPosition();
        NetworkisConnected = true;
        if (isServer)
        {
            this.onBreak += onBreak;
        }
    }

    /// <summary>
    /// Only the change to true does anything: the FromTargetToOrigin side becomes unbreakable and
    /// enterable right away, while the other side shows the connected effect and stays closed until
    /// broken.
    /// </summary>
    void OnIsConnectedChanged(bool oldValue, bool newValue)
    {
        if (newValue == true)
        {
            if (passageDir == HiddenPortalSide.FromTargetToOrigin)
            {
                SetCanBeBroken(false);

                if (openPortalFxObject)
                    openPortalFxObject.SetActive(true);

                interactable.gameObject.SetActive(true);
            }
            else
            {
                if (portalConnectedFxObject)
                    portalConnectedFxObject.SetActive(true);

                interactable.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Both effect objects start hidden so only the hook or a break can reveal them; interactable
    /// must be assigned or the subscription fails.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        interactable.OnInteraction += HandleInteraction;
        OnBreak_ClientSide += HandleBreakClientSide;
        OnBreak += HandleBreakServerSide;

        if (openPortalFxObject)
            openPortalFxObject.SetActive(false);

        if (portalConnectedFxObject)
            portalConnectedFxObject.SetActive(false);
    }
    void HandleBreakServerSide(BreakableProp prop)
    {
        if (!isConnected)
        {
            return;
        }

        onBreak?.Invoke();
    }
    void HandleBreakClientSide()
    {
        if (!isConnected)
        {
            return;
        }

        // Only the origin side opens on break, since the other side was already opened when it
        // connected.
        if (passageDir == HiddenPortalSide.FromOriginToTarget)
        {
            // 차원의 틈 연결된 상태
            if (portalConnectedFxObject)
                portalConnectedFxObject.SetActive(false);

            // 열린 차원의 틈 이펙트
            if (openPortalFxObject)
                openPortalFxObject.SetActive(true);

            interactable.gameObject.SetActive(true);
        }

        // 활성화 (Origin, Target 모두에서 발동)
        if (activePortalFxPrefab)
        {
            var pos = transform.position + Vector3.down * 0.0001f;
            var cached = SpriteFx.Pool.Spawn(activePortalFxPrefab, pos);
        }
    }
    /// <summary>
    /// Movement state is checked before the fade and again when it completes, because the player
    /// can die, enter battle or be blocked meanwhile; the enter sound plays even when the first
    /// check then aborts.
    /// </summary>
    void HandleInteraction(GameObject actor)
    {
        var player = actor.GetComponent<PlayerAvatar>();

        if (!player.IsDead && !player.IsInBattle)
        {
            if (enterSound)
                enterSound.Play();

            if (!player.CanMove || player.blockMoveByInput > 0 || player.CanFastMove.IsFalse())
                return;

            ScreenFader.Instance.FadeOut(ScreenFader.ScreenType.None, delegate
            {
                if (!player.IsDead && !player.IsInBattle)
                {
                    if (!player.CanMove || player.blockMoveByInput > 0 || player.CanFastMove.IsFalse())
                        return;

                    player.ReqSetPosition(targetPosition);
                }
                else
                {
                    return;
                }
            });

            ScreenFader.Instance.SetFadeColor(new Color(0.1f, 0f, 0f, 1f));
        }
    }

    /// <summary>
    /// Only passageDir is written; link state and target are rebuilt at runtime by Connect.
    /// </summary>
    public XElement Export()
    {
        XElement xml = new XElement("hiddenPortal");
        xml.Add(new XElement("passageDir", passageDir.ToString()));
        return xml;
    }

    /// <summary>
    /// Expects the parent element holding hiddenPortal; a missing element leaves passageDir
    /// unchanged, while an unknown name makes Enum.Parse throw.
    /// </summary>
    public void Import(XElement element)
    {
        var hiddenPortalElement = element.Element("hiddenPortal");
        if (hiddenPortalElement != null)
        {
            var passageDirElement = hiddenPortalElement.Element("passageDir");
            if (passageDirElement != null)
            {
                passageDir = (HiddenPortalSide)Enum.Parse(typeof(HiddenPortalSide), passageDirElement.Value);
            }
        }
    }
}

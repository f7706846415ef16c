using Mirror;
using UnityEngine;

/// <summary>
/// Spawned by Charm_AutoMagic: it stays with its owner and, each castIntervalTimer period while
/// the owner lives and is linked to a bolt magic charm, casts that charm's bolt at the owner's
/// nearest hostile within searchRange.
/// </summary>
public class AutoMagicCaster : NetworkBehaviour
{
    public Timer castIntervalTimer = new Timer(5f);
    public float searchRange = 8f;

    private UnitAvatar owner;
    private Charm_Magic magicCharm;

    public void Initialize(UnitAvatar owner, Charm_Magic magicCharm)
    {
        this.owner = owner;
        this.magicCharm = magicCharm;
    }

    [ServerCallback]
    private void Update()
    {
        if (!owner)
        {
            return;
        }
        transform.position = owner.transform.position;
        if (!magicCharm || owner.IsDead || !castIntervalTimer.Update(Time.deltaTime))
        {
            return;
        }
        UnitAvatar target = PlayerInputController.SearchTargetNearestPoint(owner, transform.position, searchRange);
        if (target)
        {
            ((ActiveSkill_Bolt)magicCharm.CreateMagic(transform.position)).Fire(owner, target.transform.position);
        }
    }
}

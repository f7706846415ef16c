using Mirror;
using UnityEngine;

/// <summary>
/// The miracles of a player avatar (a component of the player prefab). AddMiracle records a
/// miracle the player received (on the server); OpenMiraclePanel shows the player the miracles a
/// MiracleSelector2 offers, in UI_MiraclePanel.
/// </summary>
public class MiracleController : NetworkBehaviour
{
    public readonly SyncList<string> miracles = new SyncList<string>();

    public UnitAvatar UnitAvatar { get; private set; }
    public TopdownActor TopdownActor => UnitAvatar.TopdownActor;

    void Awake()
    {
        UnitAvatar = GetComponent<UnitAvatar>();
    }

    public void AddMiracle(string id)
    {
        if (isServer)
        {
            miracles.Add(id);
        }
        else
        {
            CmdAddMiracle(id);
        }
    }

    [Command]
    void CmdAddMiracle(string id)
    {
        miracles.Add(id);
    }

    public void OpenMiraclePanel(MiracleMetadata[] offered, MiracleSelector2 selector)
    {
        UIManager.Instance.GetElement<UI_MiraclePanel>().Open(this, offered, selector);
    }
}

/*
 * Shows a yes/no confirmation for GoToMyTown portals. On yes, a peer not running a server connects
 * to localhost, while a host moves the player to the home floor that DungeonManager finds. The
 * GoToHostTown direction and actors without a PlayerAvatar do nothing here.
 */
using Mirror;
using UnityEngine;

public class NetConnectedPortal : MonoBehaviour
{
  public enum EDirection
  {
    GoToMyTown,
    GoToHostTown
  }

  public EDirection direction;
  public LocalizedString teleportString = new LocalizedString("UI_Multiplayer_GoToMyTown");

  public void GoToConnectedSession(GameObject actor)
  {
    if(direction == EDirection.GoToMyTown)
    {
      // Confirm 메시지 출력 후 확정이면 ConnectToOtherHost.
      PlayerAvatar player = actor.GetComponent<PlayerAvatar>();
      if(!player)
      {
        return;
      }

      UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(teleportString.ToString(), () =>
      {
        if(!NetworkServer.active)
        {
          SteamInvitation.ConnectToOtherHost("localhost");
        }
        else
        {
          FloorData homeFloorData = DungeonManager.Instance.FindHomeFloor();
          if(homeFloorData != null)
          {
            DungeonManager.Instance.MoveFloor(player, homeFloorData.guid);
          }
        }
      });
    }
  }
}

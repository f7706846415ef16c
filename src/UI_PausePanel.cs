/*
 * Runs the pause menu: opening pauses game time and decides which optional buttons and the star
 * icon to show, and closing restores the time scale to 1. Giveup lets only the server end the run
 * for every connected player, after a confirmation and only while nobody is moving floors through
 * the world map. GoToTitle stops the host or client, kicks other lobby members when this player
 * owns the Steam lobby, leaves it, and loads the title scene. Connect supplies the spawner used
 * for the star and hard mode checks.
 */
using HeathenEngineering.SteamworksIntegration;
using Mirror;
using UnityEngine;
using UnityEngine.UI;

public class UI_PausePanel : UIBase, IUIPlayerSettable
{
    public Animator animator;
    public Image starImage;

    [Header("Dynamice Button")]
    public GameObject multiplayerButton;
    public GameObject hardModeInfoButton;
    public GameObject giveupButton;

    public LocalizedString giveupMessage = new LocalizedString("UI_PausePanel_Giveup");
    public LocalizedString giveupOnlyHostMessage = new LocalizedString("UI_PausePanel_Giveup");
    public LocalizedString quitMessage = new LocalizedString("UI_PausePanel_Quit");



    private PlayerSpawner spawner;

    public override void OnOpened()
    {
        base.OnOpened();

        // Rebind returns the animator to its default state so the open animation starts fresh each
        // time.
        animator.Rebind();
        
        GameTimeManager.Instance.Pause();

        // The star shows only when a connected spawner's avatar has a positive RAYETSTARFRAGMENT
        // stat; without a spawner it stays hidden.
        if (spawner && spawner.PlayerAvatar.GetCustomStatUnsafe("RAYETSTARFRAGMENT") > 0)
        {
            SetStar(true);
        }
        else
        {
            SetStar(false);
        }

        if(SwitchManager.GetDestinySwitch("EnableTowntreePortal", false))
        {
            // The multiplayer button needs the EnableTowntreePortal switch, a started run and more
            // than one player in the list.
            if (DungeonManager.Instance.isRunStarted && 
                PlayerSpawner.MultiplayerList.Count > 1)
            {
                multiplayerButton.SetActive(true);
            }
            else
            {
                multiplayerButton.SetActive(false);
            }
        }
        else
        {
            multiplayerButton.SetActive(false);
        }

        if(hardModeInfoButton)
        {
            int hardModePoint = 0;
            if (DungeonManager.Instance)
            {
                hardModePoint = DungeonManager.Instance.CalculateCurrentHardModePoints();
            }

            // Shown only with positive hard mode points and a connected player who is in a
            // dungeon.
            if (hardModePoint > 0 && spawner && spawner.PlayerAvatar.isInDungeon > 0)
            {
                hardModeInfoButton.SetActive(true);
            }
            else
            {
                hardModeInfoButton.SetActive(false);
            }
        }

        // Visible only on the server and only when AccessDeny_InDungeon is set.
        giveupButton.SetActive(NetworkServer.active && BratavexNetworkAuthenticator.AccessDeny_InDungeon);

        
    }

    public override void OnClosed()
    {
        base.OnClosed();
        GameTimeManager.Instance.ResetTimeScaleTo1();
    }

    public void Giveup()
    {
        if(!NetworkServer.active)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(giveupOnlyHostMessage.ToString(), 3, false);
            return;
        }

        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(giveupMessage.ToString(), () =>
        {
            bool canGiveup = true;
            // If the scan throws, the error is logged and canGiveup keeps the value it had, so a
            // failure before any moving player was found still lets the giveup go ahead.
            try
            {
                foreach (var entry in NetworkServer.connections)
                {
                    if (entry.Value.identity)
                    {
                        var movingAvatar = entry.Value.identity.GetComponent<PlayerAvatar>();
                        if (movingAvatar && movingAvatar.MovingFloorViaWorldmap)
                        {
                            canGiveup = false;
                            break;
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e);
            }

            if (canGiveup)
            {
                foreach (var entry in NetworkServer.connections)
                {
                    if (entry.Value.identity)
                    {
                        var avatar = entry.Value.identity.GetComponent<PlayerAvatar>();
                        if (avatar)
                        {
                            // Every connected player with an avatar dies with FallenReason.Giveup,
                            // not just the local one.
                            avatar.Die(FallenReason.Giveup);
                        }
                    }
                }

                Close();
            }
        });
    }

    public void GoToTitle()
    {
        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(quitMessage.ToString(), () =>
        {
            // Restores normal time first, since OnOpened paused it and the scene is being left.
            GameTimeManager.Instance.ResetTimeScaleTo1();

            BratavexNetworkManager mng = NetworkManager.singleton as BratavexNetworkManager;
            
            // Set before stopping, so the flag is already true while StopHost or StopClient runs.
            mng.requestSelfLeave = true;

            if (NetworkServer.active)
            {
                mng.StopHost();
            }
            else
            {
                mng.StopClient();
            }

            GameObject obj = SingletonObject.Find("SteamManager");
            if(obj && obj.TryGetComponent(out LobbyManager lobbyManager))
            {
                // Only the lobby owner kicks; every member whose id differs from the local user's
                // is removed before the owner leaves.
                if(lobbyManager.IsPlayerOwner)
                {
                    foreach(var member in lobbyManager.Members)
                    {
                        if(member.user.id != UserData.Me.id)
                        {
                            Debug.Log("Kick " + member.user.Nickname);
                            member.Kick();
                        }
                    }
                }

                if (lobbyManager.HasLobby)
                {
                    lobbyManager.Leave();
                }
            }

            mng.GoToTitleScene();
        });
    }

    public void GoToDesktop()
    {
        // Application.Quit has no effect in the Unity editor.
        Application.Quit();
    }

    public void SetStar(bool value)
    {
        starImage.gameObject.SetActive(value);
    }

    public void Connect(GameObject playerObject)
    {
        spawner = playerObject.GetComponent<PlayerSpawner>();
    }

    public void Disconnect()
    {
        this.spawner = null;
    }
}

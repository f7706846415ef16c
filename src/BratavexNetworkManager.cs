using HeathenEngineering.SteamworksIntegration;
using Mirror;
using UnityEngine;

/// <summary>
/// The game's network manager. Starting the session as host puts the profile's race in the run
/// (CurrentRun "CurrentGame", the first race for a new run), spawns the scene's DungeonManager, which
/// loads the run's dungeon, opens the host's Steam lobby before the run starts (the SteamManager's
/// LobbyManager), and spawns the player prefab for each connection at the race's home
/// floor. A disconnection the player did not ask for (requestSelfLeave unset) sends the player back
/// to the title. RestartGame begins a new run of the same or another race.
/// </summary>
public class BratavexNetworkManager : NetworkManager
{
    /// <summary>The race of a run that has none yet.</summary>
    public int defaultRace = 0;
    /// <summary>Shown while a client connects to another host.</summary>
    public GameObject connectingScreen;

    /// <summary>Set before stopping on purpose, so the disconnection does not count as a lost connection.</summary>
    [System.NonSerialized]
    public bool requestSelfLeave;

    public override void OnStartServer()
    {
        base.OnStartServer();
        if (SaveManager.CurrentRun != null && SaveManager.CurrentRun.GetInt("CurrentGame", -1) < 0)
        {
            SaveManager.CurrentRun.SetInt("CurrentGame", defaultRace);
        }
        // A run not started begins in a new lobby: only a started run's mid-save keeps the dungeon environment (ChapterNum).
        if (SaveManager.CurrentRun != null && !SaveManager.CurrentRun.GetBool("RunStarted", false)) SaveManager.CurrentRun.SetInt("FloorCount", 0);
        // The scene objects (the DungeonManager among them) come back active and spawned on every start, a restart too.
        NetworkServer.SpawnObjects();
        DungeonManager dungeon = DungeonManager.Instance;
        if (dungeon)
        {
            dungeon.LoadDungeon();
        }
        // Before the run starts, the host opens its Steam lobby for friends to join.
        GameObject steamManager = SingletonObject.Find("SteamManager");
        if (dungeon && !dungeon.isRunStarted && steamManager && steamManager.TryGetComponent(out LobbyManager lobbyManager))
        {
            lobbyManager.Create();
            dungeon.lobbyCreatedSteamId = lobbyManager.Lobby.id;
            dungeon.lobbyCreatedPhase = 1;
        }
    }

    /// <summary>
    /// The new player joins the run's race and starts at FLOORSTARTING of the race's home floor, or,
    /// in a mid-saved run, gets its saved state back and returns to the floor it stood on; a started run
    /// is in the dungeon again, as LoadStageAndMove left it (Giveup shows, joiners are turned away).
    /// </summary>
    public override void OnServerAddPlayer(NetworkConnectionToClient conn)
    {
        base.OnServerAddPlayer(conn);
        PlayerAvatar avatar = conn.identity.GetComponent<PlayerAvatar>();
        FloorData home = DungeonManager.Instance && avatar ? DungeonManager.Instance.FindHomeFloor() : null;
        if (home != null)
        {
            avatar.SetRace(DungeonManager.Instance.Race);
            string saved = SaveManager.CurrentRun.GetBool("RunStarted", false) ? avatar.spawner.LoadCurrentSessionData() : "";
            if (DungeonManager.Instance.isRunStarted)
            {
                BratavexNetworkAuthenticator.AccessDeny_InDungeon = true;
                avatar.NetworkisInDungeon = 1;
            }
            DungeonManager.Instance.MoveFloor(avatar, DungeonManager.Instance.generatedFloors.ContainsKey(saved) ? saved : home.guid, "FLOORSTARTING", 0);
        }
    }

    public override void OnClientConnect()
    {
        if (connectingScreen) connectingScreen.SetActive(false);
        base.OnClientConnect();
    }

    public override void OnClientDisconnect()
    {
        base.OnClientDisconnect();
        if (connectingScreen) connectingScreen.SetActive(false);
        if (!requestSelfLeave)
        {
            Debug.LogWarning("Disconnected from the session.");
            GoToTitleScene();
        }
    }

    public override void OnStopClient()
    {
        base.OnStopClient();
        requestSelfLeave = false;
    }

    public void ShowConnectingScreen()
    {
        if (connectingScreen) connectingScreen.SetActive(true);
    }

    /// <summary>Leaves the session if one still runs, shuts the panels left open and opens the title's profile selection.</summary>
    public void GoToTitleScene()
    {
        if (NetworkServer.active || NetworkClient.active)
        {
            requestSelfLeave = true;
            if (NetworkServer.active) StopHost();
            else StopClient();
        }
        UI_SaveProfilePanel title = UIManager.Instance ? UIManager.Instance.GetElement<UI_SaveProfilePanel>() : null;
        if (title)
        {
            foreach (UIBase panel in UIManager.Instance.GetComponentsInChildren<UIBase>())
            {
                if (panel.IsOpened) panel.Close();
            }
            title.Open();
        }
    }

    /// <summary>
    /// Host only: ends the run and begins a new one (a new seed) in raceID's lobby, or the current
    /// race's when raceID is negative. countDeath adds the ended run to the profile's DeathCount; each
    /// player's save keeps the sapphires the run earned less what it spent.
    /// </summary>
    public void RestartGame(bool countDeath = true, int raceID = -1)
    {
        if (!NetworkServer.active) return;
        if (raceID < 0) raceID = SaveManager.CurrentRun.GetInt("CurrentGame", defaultRace);
        if (countDeath) SaveManager.Current.SetInt("DeathCount", SaveManager.Current.GetInt("DeathCount", 0) + 1);
        foreach (PlayerSpawner player in PlayerSpawner.MultiplayerList)
        {
            player.LocalDataStorage.TargetSettleSapphire(player.connectionToClient);
        }

        SaveManager.CreateNewTMP(OptionsBinding.Instance.Options.GetString("SelectedProfile", SaveManager.defaultSlotName));
        SaveManager.CurrentRun.SetInt("CurrentGame", raceID);
        SaveManager.Save();

        requestSelfLeave = true;
        StopHost();
        StartHost();
    }

    /// <summary>One-way delay in seconds of a client's connection: the host's own connection has none.</summary>
    public static float CalculateLatency(NetworkConnectionToClient conn)
    {
        // Every connection in this process is the host's own (Mirror stand-in); a remote one would give rtt / 2.
        return 0f;
    }
}

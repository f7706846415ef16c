/*
 * Turns Steam lobby invitations into a checked join and reacts to lobby events. An invite from the
 * command line, a friend invite or a background join stores the lobby in backgroundInvited, sets
 * invitePhase to 1 and asks Steam for the lobby's data. When that data arrives, HandleDataUpdated
 * moves to phase 2 and enables the component; the next Update compares version and chapter, joins
 * or shows a message, then resets the phase and disables itself. A kick follows the same
 * enable-then-Update pattern through isKicked. ConnectToOtherHostCoroutine stops the current
 * session, reloads the last profile and hosts or connects to an address.
 */
using Febucci.UI;
using HeathenEngineering;
using HeathenEngineering.SteamworksIntegration;
using HeathenEngineering.SteamworksIntegration.UI;
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Client = HeathenEngineering.SteamworksIntegration.API.Matchmaking.Client;

public class SteamInvitation : MonoBehaviour
{
    /// <summary>
    /// Pairs a Steam enter-response code with the message shown when joining fails with that code.
    /// </summary>
    [System.Serializable]
    public class JoinFailMessage
    {
        public Steamworks.EChatRoomEnterResponse response;
        public LocalizedString message = new LocalizedString("Steam_Lobby_Success");
    }

    public LocalizedString inviteGuide = new LocalizedString("UI_Multiplayer_InviteGuide");
    public LocalizedString leaveGuide = new LocalizedString("UI_Multiplayer_LeaveGuide");
    public LocalizedString differentVersionErrorMessage = new LocalizedString("UI_Multiplayer_Error_DifferentVersion");
    public LocalizedString kickedMessage = new LocalizedString("UI_Multiplayer_Kicked");
    public LocalizedString notPlayableYetMessage = new LocalizedString("UI_Multiplayer_NotPlayableYet");
    public LocalizedString notPlayableDiffChapterMessage = new LocalizedString("UI_Multiplayer_NotPlayableDiffChapter");
    public LocalizedString userJoinedLog = new LocalizedString("MultiplayerMessage_Steam_PartyJoined");
    public LocalizedString userLeftLog = new LocalizedString("MultiplayerMessage_Steam_PartyLeft");
    public LocalizedString kickedByHostMessage = new LocalizedString("Steam_Kicked_By_Host");
    public LocalizedString unknownErrorMessage = new LocalizedString("Steam_Lobby_Unknown_Error");

    /// <summary>
    /// When several entries share a response, the first in list order wins; codes with no entry
    /// fall back to the raw enum name.
    /// </summary>
    public List<JoinFailMessage> joinFailMessages = new List<JoinFailMessage>();

    /// <summary>
    /// Lobby an invite points at while its data is requested and checked; reset to default after
    /// every outcome.
    /// </summary>
    private LobbyData backgroundInvited;
    /// <summary>
    /// 0 means idle and accepting new invites, 1 means lobby data was requested, and 2 means the
    /// data arrived and Update should run the check.
    /// </summary>
    private int invitePhase;

    /// <summary>
    /// Set when the host asks this player to leave; Update consumes it once and clears it.
    /// </summary>
    private bool isKicked;

    /// <summary>
    /// False until the first Update reads the Steam lobby invite from the command line.
    /// </summary>
    private bool firstCommandlineInviteCheck; 

    private LobbyManager lobbyManager;

    /// <summary>
    /// Static so the static reconnect coroutine and Update share it; while it is true, a pending
    /// kick neither stops the client nor shows the kicked box.
    /// </summary>
    public static bool waitForExternalConnect;

    /// <summary>
    /// Subscribes to both the lobby manager's data event and the client-wide lobby data event, so
    /// HandleDataUpdated can run twice for one update; its phase check ignores the second call.
    /// </summary>
    private void Awake()
    {
        Debug.Log("SteamInvitation Awake");
        lobbyManager = GetComponent<LobbyManager>();

        lobbyManager.evtEnterSuccess.AddListener(HandleEnterSuccess);
        lobbyManager.evtEnterFailed.AddListener(HandleLobbyJoinFailed);

        lobbyManager.evtLeave.AddListener(HandleLeave);
        lobbyManager.evtAskedToLeave.AddListener(HandleAskedLeave);

        lobbyManager.evtUserJoined.AddListener(HandleUserJoined);
        lobbyManager.evtUserLeft.AddListener(HandleUserLeft);

        lobbyManager.evtDataUpdated.AddListener(HandleDataUpdated);
        Client.EventLobbyDataUpdate.AddListener(HandleDataUpdated);
    }

    private void OnDestroy()
    {
        Debug.Log("SteamInvitation OnDestroy");

        lobbyManager.evtEnterSuccess.RemoveListener(HandleEnterSuccess);
        lobbyManager.evtEnterFailed.RemoveListener(HandleLobbyJoinFailed);

        lobbyManager.evtLeave.RemoveListener(HandleLeave);
        lobbyManager.evtAskedToLeave.RemoveListener(HandleAskedLeave);

        lobbyManager.evtUserJoined.RemoveListener(HandleUserJoined);
        lobbyManager.evtUserLeft.RemoveListener(HandleUserLeft);

        lobbyManager.evtDataUpdated.RemoveListener(HandleDataUpdated);
        Client.EventLobbyDataUpdate.RemoveListener(HandleDataUpdated);
    }

    /// <summary>
    /// Runs only while enabled, and every branch that finishes disables the component again, so
    /// HandleDataUpdated or HandleAskedLeave must re-enable it before it runs once more.
    /// </summary>
    private void Update()
    {
        // Without a network manager the method returns while staying enabled, so it retries every
        // frame until one exists.
        if (!NetworkManager.singleton)
        {
            Debug.LogError("NetworkManager is not active. Waiting...");
            return;
        }
        // 초기값이 true이면서 중복강제 추방 방지. 
        if (isKicked)
        {
            Debug.Log("Kicked");
            // Only a pure client that is not reconnecting is stopped and sent to the title scene
            // from the message box; a host or an inactive client just has the flag cleared.
            if (!NetworkServer.active && NetworkClient.active && !waitForExternalConnect)
            {
                BratavexNetworkManager network = NetworkManager.singleton as BratavexNetworkManager;
                network.requestSelfLeave = true;
                network.StopClient();
                UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYes(kickedByHostMessage.ToString(), () =>
                {
                    (NetworkManager.singleton as BratavexNetworkManager).GoToTitleScene();
                });
            }
            isKicked = false;
            enabled = false;
            return;
        }

        // The command-line check runs on the first Update that gets past the kick check, whatever
        // enabled it; a nonzero lobby id starts phase 1 just like an accepted invite.
        if (!firstCommandlineInviteCheck)
        {
            Debug.Log("First Commandline Invite Check");
            var param = CommandLine.GetSteamLobbyInvite();
            //invite가 있을 경우 로비 데이터를 요청함.
            if (param != 0)
            {
                backgroundInvited = param;
                invitePhase = backgroundInvited.RequestData() ? 1 : 0;
            }
            firstCommandlineInviteCheck = true;
            enabled = false;
            return;
        }

        // 이미 로비에 참여 중이면 업데이트 중단
        if (lobbyManager.HasLobby)
        {
            // Already in a lobby, so any pending invite is dropped instead of joined.
            Debug.Log("Lobby Manager Has Lobby");
            invitePhase = 0;
            backgroundInvited = default;
            enabled = false;
            return;
        }
        // Any phase other than 2 here means no lobby data has arrived for the invite, so it is
        // abandoned.
        if (invitePhase != 2)
        {
            Debug.LogError("Background Invite Process Error");
            invitePhase = 0;
            backgroundInvited = default;
            enabled = false;
            return;
        }


        if (backgroundInvited.IsValid)
        {
            // 0: 정상 참여, 1: 아직 개발안된 챕터, 2: 다른챕터, 3: 로비 챕터 정보 없음, 100: 버전이 다름
            int playable = 1;
            // Any difference between Application.version and the lobby's GameVersion string
            // rejects the lobby with code 100 before chapters are read.
            string lobbyVersion = backgroundInvited.GameVersion;
            if (Application.version != lobbyVersion)
            {
                // 버전이 다름.
                playable = 100;
            }
            else
            {
                string lobbyChapter = backgroundInvited["Chapter"];
                // Example: "4-1" splits into "4" and "1", giving chapter 4 and sub-chapter 1; a
                // part that fails to parse becomes 1000 for the chapter or 0 for the sub-chapter,
                // and parts after the second are ignored.
                string[] split = lobbyChapter.Split("-");

                int lobbyChapterNum = -1;
                int lobbySubChapterNum = -1;
                // "" -> 1000-0
                // "1" -> 1-0
                // "4-1" -> 4-1
                if (string.IsNullOrEmpty(lobbyChapter))
                {
                    lobbyChapterNum = 1000;
                    lobbySubChapterNum = 0;
                }
                else if (split.Length == 1)
                {
                    if (int.TryParse(split[0], out int lobbyChapterParse))
                    {
                        lobbyChapterNum = lobbyChapterParse;
                    }else
                    {
                        lobbyChapterNum = 1000;
                    }
                    lobbySubChapterNum = 0;
                }
                else
                {
                    if (int.TryParse(split[0], out int lobbyChapterParse))
                    {
                        lobbyChapterNum = lobbyChapterParse;
                    }
                    else
                    {
                        lobbyChapterNum = 1000;
                    }
                    if (int.TryParse(split[1], out int lobbySubChapterParse))
                    {
                        lobbySubChapterNum = lobbySubChapterParse;
                    }
                    else
                    {
                        lobbySubChapterNum = 0;
                    }
                }

                // 세이브 데이터가 있을 시
                if (SaveManager.Current != null)
                {
                    // 기본값
                    int myChapter = 0;

                    //트리타운 대화 수치 복원
                    if (SwitchManager.GetDestinySwitch("DeepCave_Hero_Meet_3", false))
                    {
                        // myChapter comes from the highest DeepCave_Hero_Meet switch that is set:
                        // 1, 3 or 5 for meetings 1 to 3, one more when the matching TreeTalk
                        // switch is also set, and 0 when none is set.
                        if (SwitchManager.GetDestinySwitch("DeepCave_Hero_Meet_3_TreeTalk", false))
                        {
                            myChapter = 6;
                        }
                        else
                        {
                            myChapter = 5;
                        }
                    }
                    else if (SwitchManager.GetDestinySwitch("DeepCave_Hero_Meet_2", false))
                    {
                        if (SwitchManager.GetDestinySwitch("DeepCave_Hero_Meet_2_TreeTalk", false))
                        {
                            myChapter = 4;
                        }
                        else
                        {
                            myChapter = 3;
                        }
                    }
                    else if (SwitchManager.GetDestinySwitch("DeepCave_Hero_Meet_1", false))
                    {
                        if (SwitchManager.GetDestinySwitch("DeepCave_Hero_Meet_1_TreeTalk", false))
                        {
                            myChapter = 2;
                        }
                        else
                        {
                            myChapter = 1;
                        }
                    }

                    // 트리타운 포탈이 활성화되어 있다면
                    if (SwitchManager.GetDestinySwitch("EnableTowntreePortal", false))
                    {
                        // 로비가 create되어 챕터 정보가 empty string이라면 1000-0이라는 챕터로 작성함.
                        if (lobbyChapterNum == 1000)
                        {
                            // With no save, or with the EnableTowntreePortal switch off, none of
                            // these branches run and playable stays 1, which shows
                            // notPlayableYetMessage. Code 3 here has no message of its own and
                            // shows unknownErrorMessage.
                            playable = 3;
                        }
                        else if (lobbyChapterNum >= 4 && lobbySubChapterNum > 0)
                        {
                            // Lobbies at chapter 4 or later with a sub-chapter above 0 compare
                            // against the first of the player's current main quest nodes: a higher
                            // chapter joins, and the same chapter joins when the sub-chapter is at
                            // least the lobby's. Example: lobby 4-2 against node 4-1 gives 2,
                            // against 4-3 or 5-0 gives 0, and no node at all gives 2.
                            List<MainQuestNodeEntity> MyMainQuestNode = QuestDatabase.GetCurrentMainQuestNode(SaveManager.Current);
                            if (MyMainQuestNode != null && MyMainQuestNode.Count > 0)
                            {
                                int myMainQuestNode = MyMainQuestNode[0].questChapterNum;
                                int mySubMainQuestNode = MyMainQuestNode[0].subChapterNum;
                               
                                if (myMainQuestNode > lobbyChapterNum)
                                {
                                    playable = 0;
                                } else if(myMainQuestNode == lobbyChapterNum)
                                {
                                    if (mySubMainQuestNode >= lobbySubChapterNum)
                                    {
                                        playable = 0;
                                    }
                                    else
                                    {
                                        playable = 2;
                                    }
                                }
                                else
                                {
                                    playable = 2;
                                }
                            }
                            else
                            {
                                playable = 2;
                            }
                        }
                        else
                        {
                            // All other lobbies, such as "3" or "4-0", compare the progress value
                            // built from the story switches and myChapter with the lobby chapter:
                            // progress 3 joins a chapter 3 lobby, while progress 2 gets code 2.
                            int myProgress = PlayerLocalDataStorage.CalculateMainQuestProgress(
                                SwitchManager.GetDestinySwitch("PrologueClear", false),
                                SwitchManager.GetDestinySwitch("Chapter2Clear", false),
                                SwitchManager.GetDestinySwitch("Chapter1Clear", false),
                                SwitchManager.GetDestinySwitch("Chapter2Complete", false),
                                SwitchManager.GetDestinySwitch("Chapter1Complete", false),
                                SwitchManager.GetDestinySwitch("Chapter3Begin", false),
                                myChapter);

                            if (myProgress >= lobbyChapterNum)
                            {
                                playable = 0;
                            }
                            else
                            {
                                playable = 2;
                            }
                        }
                    }
                }
            }

            if (playable == 0)
            {
                // Only code 0 joins; every other code only shows a message.
                lobbyManager.Join(backgroundInvited);
            }
            else
            {
                // Messages need both UIManager and its system message element; without them a
                // rejected invite is dropped with no message.
                if (UIManager.Instance != null)
                {
                    UI_SystemMessage systemMessage = UIManager.Instance.GetElement<UI_SystemMessage>();
                    if (systemMessage != null)
                    {
                        if (playable == 1)
                        {
                            systemMessage.Open(notPlayableYetMessage.ToString(), 3.5f, false);
                        }
                        else if (playable == 2)
                        {
                            systemMessage.Open(notPlayableDiffChapterMessage.ToString(), 3.0f, false);
                        }
                        else if (playable == 100)
                        {
                            // The localized text gets MY_VERSION and LOBBY_VERSION replaced with
                            // the two version strings.
                            var parm = new Loc.KeywordValue[] { new Loc.KeywordValue("MY_VERSION", Application.version), new Loc.KeywordValue("LOBBY_VERSION", lobbyVersion) };

                            UIManager.Instance.GetElement<UI_SystemMessage>().Open(Loc.Convert(differentVersionErrorMessage.ToString(), parm), 3.0f, false);
                        }
                        else
                        {
                            systemMessage.Open(unknownErrorMessage.ToString(), 3.0f, false);
                        }
                    }
                }
            }

            // Resetting to phase 0 lets HandleLobbyInviteAccepted and HandleBackgroundInviteJoined
            // accept the next invite.
            invitePhase = 0;
            backgroundInvited = default;
            enabled = false;
            return;
        }

        // Reached when the lobby in phase 2 is not valid; the invite is dropped the same way.
        Debug.LogError("Invalid Background Invite");
        invitePhase = 0;
        backgroundInvited = default;
        enabled = false;
    }

    /// <summary>
    /// Compares the stored lobby with the updated one, so data for other lobbies is ignored, and
    /// stores the updated LobbyData before switching to phase 2; enabling the component is what
    /// makes Update run the check.
    /// </summary>
    private void HandleDataUpdated(LobbyDataUpdateEventData update)
    {
        // 1단계 데이터 요청이 진행중이거나 대기중일 때, 요청한 데이터라면
        if (invitePhase == 1 && backgroundInvited == update.lobby)
        {
            Debug.Log("evtDataUpdated : " + update.lobby.Name);
            backgroundInvited = update.lobby;
            invitePhase = 2;
            // Update 이벤트로 가입요청
            enabled = true;
        }
    }

    private void HandleEnterSuccess(LobbyData lobby)
    {
        Debug.Log("evtEnter");
    }

    /// <summary>
    /// Leaves the Steam lobby at once but leaves stopping the network client to Update, which runs
    /// because the component is re-enabled here.
    /// </summary>
    private void HandleAskedLeave()
    {
        Debug.Log("evtAskedLeave");
        lobbyManager.Leave();

        isKicked = true;
        enabled = true;
    }

    private void HandleLeave()
    {
        Debug.Log("evtLeave");
    }

    /// <summary>
    /// Join and leave lines are written to the game log only when a DungeonManager exists and its
    /// run has not started.
    /// </summary>
    private void HandleUserJoined(UserData user)
    {
        if (DungeonManager.Instance && !DungeonManager.Instance.isRunStarted)
        {
            GameLogWriter.Instance.WriteLog(Loc.Convert(userJoinedLog.ToString(), "PLAYER", user.Nickname, true), Color.yellow);
        }
    }

    private void HandleUserLeft(UserLobbyLeaveData left)
    {
        if (DungeonManager.Instance && !DungeonManager.Instance.isRunStarted)
        {
            GameLogWriter.Instance.WriteLog(Loc.Convert(userLeftLog.ToString(), "PLAYER", left.user.Nickname, true), Color.yellow);
        }

        // 로비의 호스트라면 나간 사람을 추방 목록에서 제거합니다.
        if (lobbyManager.IsPlayerOwner)
        {
            lobbyManager.Lobby.RemoveFromKickList(left.user);
        }
    }

    /// <summary>
    /// Not subscribed in Awake; when called outside a dungeon run it shows the invite guide for 3.5
    /// seconds.
    /// </summary>
    public void HandleLobbyCreate(LobbyData data)
    {
        if (DungeonManager.Instance && !DungeonManager.Instance.isRunStarted)
        {
            UIManager.Instance.GetElement<UI_SystemMessage>().Open(inviteGuide.ToString(), 3.5f, false);
        }
    }

    public void HandleLobbyJoinFailed(Steamworks.EChatRoomEnterResponse data)
    {
        if (DungeonManager.Instance && !DungeonManager.Instance.isRunStarted)
        {
            // Any exception while building or showing the message is logged and swallowed, so it
            // does not escape into the lobby manager's event call.
            try
            {
                string response = GetLocalizedLobbyErrorMessage(data);
                UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYes("Join Lobby Failed : " + response, null);
            }
            catch (System.Exception e)
            {
                Debug.LogError("HandleLobbyJoinFailed : " + e.Message);
                Debug.LogException(e);
            }
        }
    }

    private string GetLocalizedLobbyErrorMessage(Steamworks.EChatRoomEnterResponse response)
    {
        foreach (var i in joinFailMessages)
        {
            if (i.response == response)
            {
                return i.message.ToString();
            }
        }
        return "ERROR : " + response.ToString();
    }

    /// <summary>
    /// Refuses once another invite's data has arrived, otherwise requests data and enters phase 1
    /// if the request went out; the next step happens in HandleDataUpdated, not here.
    /// </summary>
    public void HandleBackgroundInviteJoined(LobbyData lobby)
    {
        if (invitePhase == 2)
        {
            Debug.LogError("HandleLobbyInviteAccepted : 이미 초대 수락 함");
            return;
        }

        // Steam에 데이터 요청을 진행하고 진행 여부를 반환
        bool result = lobby.RequestData();

        // 처리 단계(1단계 : 초안 -> 1.5단계 : 요청 -> 2단계 : 적합성 검토 -> 3단계 : 호스트에 가입)
        invitePhase = result ? 1 : 0;
        // 백그라운드 가입 중인 로비 데이터
        backgroundInvited = lobby;

        Debug.Log("HandleLobbyInviteJoined : " + result);
    }

    /// <summary>
    /// Entry point for an accepted friend invite, with the same steps as
    /// HandleBackgroundInviteJoined; a second invite is rejected and logged once the pending one's
    /// data has arrived, and replaces the pending one before that.
    /// </summary>
    public void HandleLobbyInviteAccepted(LobbyData lobby, UserData data)
    {
        if (invitePhase == 2)
        {
            Debug.LogError("HandleLobbyInviteAccepted : 이미 초대 수락 함");
            return;
        }

        // Steam에 데이터 요청을 진행하고 진행 여부를 반환
        bool result = lobby.RequestData();

        // 처리 단계(1단계 : 초안 -> 1.5단계 : 요청 -> 2단계 : 적합성 검토 -> 3단계 : 호스트에 가입)
        invitePhase = result ? 1 : 0;
        // 백그라운드 가입 중인 로비 데이터
        backgroundInvited = lobby;

        Debug.Log("HandleLobbyInviteAccepted : " + result);
    }

    /// <summary>
    /// Runs on the ScreenFader instance because a static method has no MonoBehaviour of its own to
    /// start a coroutine on.
    /// </summary>
    public static void ConnectToOtherHost(string address)
    {
        ScreenFader.Instance.StartCoroutine(ConnectToOtherHostCoroutine(address));
    }

    public static IEnumerator ConnectToOtherHostCoroutine(string address)
    {
        if(waitForExternalConnect)
        {
            Debug.Log("ConnectToOtherHostCoroutine : 이미 외부 연결 대기중");
            yield break;
        }
        // The flag blocks a second reconnect and the kick handling in Update until the coroutine
        // finishes.
        waitForExternalConnect = true;

        (NetworkManager.singleton as BratavexNetworkManager).requestSelfLeave = true;
        // A host stops both server and client; a pure client stops only its client.
        if (NetworkServer.active)
        {
            NetworkManager.singleton.StopHost();
        }
        else
        {
            NetworkManager.singleton.StopClient();
        }

        // Waits until ScreenFader is no longer fading, then two more seconds, before loading.
        while (ScreenFader.Instance.IsFading)
        {
            yield return null;
        }

        Debug.Log("Server Disconnected");

        yield return new WaitForSeconds(2.0f);

        // 마지막 선택 슬롯 로드.
        string lastSelectedProfileName = OptionsBinding.Instance.Options.GetString("SelectedProfile", SaveManager.defaultSlotName);
        // Reads the last selected profile name from the options, falling back to the default slot;
        // if that save fails to load, nothing is started and the flag is only cleared later.
        if (SaveManager.Load(lastSelectedProfileName))
        {
            SaveManager.CreateNewTMP(lastSelectedProfileName);
            yield return new WaitForSeconds(0.3f);
            while (!NetworkManager.singleton)
            {
                yield return null;
            }

            Debug.Log("Request to connect " + address);
            // The exact string "localhost" makes this player the host; any other address connects
            // as a client after showing the connecting screen.
            if (address == "localhost")
            {
                NetworkManager.singleton.StartHost();
            }
            else
            {
                if (NetworkManager.singleton is BratavexNetworkManager bratavexNetwork)
                {
                    bratavexNetwork.ShowConnectingScreen();
                }
                NetworkManager.singleton.networkAddress = address;
                NetworkManager.singleton.StartClient();
            }
        }

        // The flag stays set for two more seconds after starting, whether or not a connection was
        // attempted.
        yield return new WaitForSeconds(2.0f);

        waitForExternalConnect = false;
    }
}

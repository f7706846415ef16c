/*
 * Runs a server-authoritative boss encounter and mirrors it on every client. A client's request
 * becomes a server command that spawns and scales the boss, then runs the intro coroutine. The
 * boss AI's dramatic-death callbacks run the reward and revive step. Client RPCs drive the camera,
 * letterbox, panels, HP bar and music for each phase. spawnState is read and written only on the
 * server and moves from None to Spawned to EndBattle. The SyncVar playerPrevent tells each client
 * when to keep its own player inside the arena rectangle.
 */
using FMODUnity;
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SeedBossSpawner : NetworkBehaviour, IRandomID
{
    public Vector2 spawnOffset = Vector2.zero;
    public float defaultDirection = 1f; // 1f == right, -1f == left

    [Header("Spawner")]
    public BossEnvironment environment;
    /// <summary>
    /// Gates the whole encounter: CmdSpawnBoss acts only from None, and the wipe check in Update
    /// only runs in Spawned. Nothing in this class returns it to None, so the boss spawns at most
    /// once per spawner.
    /// </summary>
    ESpawnState spawnState = ESpawnState.None;
    private enum ESpawnState
    {
        None,
        Spawned,
        EndBattle,
    }

    public EventReference bossBgmEvent;

    [Header("Skip")]
    Coroutine currentEnterCoroutine;
    bool skippable = false;
    bool skipped = false;

    [Header("Reward")]
    public Vector2 bossRewardPosition = new Vector2(0f, 0f);
    public bool enableReward = true;
    public int sapphireRewardAmount = 2;
    public string sephiritePrefabResource = "Sephirite_Huge";
    public string tabletSephiritePrefabResource = "Sephirite_Tablet";

    [Header("Boss")]
    public SocialIDEntity bossSocialID;
    public float hpBonusPercent;
    public float damageBonusPercent;
    [SyncVar] public UnitAvatar bossObject;
    [SyncVar] public UnitAI_BossBasic bossAI;

    [Header("Hp Bar")]
    public UI_BossHPBar bossHpBarPrefab;
    UI_BossHPBar bossHPBar;

    [Header("Chapter3 Reward")]
    public GameObject chapter3RewardObject;

    [Header("Prevent Area")]
    public bool bossPreventAreaEnabled = true;
    /// <summary>
    /// Arena rectangle corners, relative to the spawner's position. They are used for the gizmo,
    /// for the boss's own confinement and for each client's confinement.
    /// </summary>
    public Vector2 playerPreventArea_lb;
    public Vector2 playerPreventArea_rt;
    [SyncVar] public bool playerPrevent;
    /// <summary>
    /// Client-local flag so PreventPosition and ResetPreventPosition are each called once per
    /// transition instead of every frame.
    /// </summary>
    public bool hasPlayerPrevented = false;

    /// <summary>
    /// Set through SetRandomID. It is copied onto the boss and used as the base seed for each
    /// player's reward.
    /// </summary>
    public int RandomID { get; private set; }

    #region Gizmos
    private void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position + (Vector3)bossRewardPosition, 0.15f);

        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position + (Vector3)spawnOffset, 0.15f);

        Gizmos.color = Color.yellow;
        // Box centre is the midpoint of the two corners and its size is rt minus lb, which matches
        // the rectangle Update tests.
        Gizmos.DrawWireCube((Vector2)transform.position + (playerPreventArea_lb + playerPreventArea_rt) / 2f, playerPreventArea_rt - playerPreventArea_lb);
    }
    #endregion

    #region Main
    private void Update()
    {
        if(isServer)
        {
            if (spawnState == ESpawnState.Spawned)
            {
                // The battle ends when the dead player count equals the connection count, that is,
                // when every connected player is dead.
                int deadPlayerCount = 0;
                foreach (KeyValuePair<int, NetworkConnectionToClient> connectionPair in NetworkServer.connections)
                {
                    if (connectionPair.Value.identity && connectionPair.Value.identity.GetComponent<PlayerAvatar>().IsDead)
                    {
                        deadPlayerCount += 1;
                    }
                }

                if (NetworkServer.connections.Count == deadPlayerCount)
                {
                    Debug.Log("GameOver");
                    // Leaving Spawned here means the wipe is detected once, not again on every
                    // following frame.
                    spawnState = ESpawnState.EndBattle;  //prevent threecalling
                    RpcStopBattle();
                }
            }

            // Once every player has voted, the intro stops and its tail runs here, as in BossSpawner.
            if (skippable && !skipped && DungeonManager.Instance.bossSkipVoteList.Count >= PlayerSpawner.MultiplayerList.Count)
            {
                StopCoroutine(currentEnterCoroutine);
                currentEnterCoroutine = null;
                skipped = true;
                bossAI.DestroyCurrentSpeechBubble();
                bossAI.SkipEnterAction(null);
                bossObject.NetworkcanBeTarget = (sbyte)(bossObject.canBeTarget + 1);
                RpcHelloEnd(true);
                bossAI.enabled = true;
                bossObject.StopInvulnerable();
                RpcStartBattle();
            }
        }
        if (isClient)
        {
            if (GameCamera.Instance)
            {
                PlayerAvatar observer = GameCamera.Instance.Observer;
                if (observer)
                {
                    // Confinement applies only while the server says so and the local player is
                    // alive. Death or playerPrevent turning false falls into the else branch and
                    // releases it.
                    if (playerPrevent && !observer.IsDead)
                    {
                        Vector2 lb = transform.position + (Vector3)playerPreventArea_lb;
                        Vector2 rt = transform.position + (Vector3)playerPreventArea_rt;
                        Vector3 pos = observer.transform.position;
                        // Inside test with inclusive edges: a player standing exactly on a border
                        // counts as inside. A player still outside is not clamped until they walk
                        // in.
                        if (!(pos.x < lb.x || pos.y < lb.y || pos.x > rt.x || pos.y > rt.y))
                        {
                            if (!hasPlayerPrevented)
                            {
                                // The key 1 must match the one passed to ResetPreventPosition here
                                // and in OnDestroy, or the release would not undo this call.
                                observer.TopdownRigidbody.PreventPosition(1, lb, rt);
                                hasPlayerPrevented = true;
                            }
                        }
                    }
                    else
                    {
                        if (hasPlayerPrevented)
                        {
                            observer.TopdownRigidbody.ResetPreventPosition(1);
                            hasPlayerPrevented = false;
                        }
                    }
                }
            }
        }
    }

    private void OnDestroy()
    {
        // Releases the local player's confinement if the spawner is destroyed while it is active,
        // so the player is not left boxed in.
        if (hasPlayerPrevented && GameCamera.Instance)
        {
            PlayerAvatar observer = GameCamera.Instance.Observer;
            if (observer)
            {
                observer.TopdownRigidbody.ResetPreventPosition(1);
            }
        }
    }
    public void SpawnBoss(GameObject actor)
    {      
        // Only actors carrying a PlayerAvatar can start the fight. Anything else is ignored
        // without a message.
        if (actor.TryGetComponent<PlayerAvatar>(out PlayerAvatar player))
            CmdSpawnBoss(player);
    }
    /// <summary>
    /// requiresAuthority = false lets any client call this on the spawner it does not own. The body
    /// runs on the server.
    /// </summary>
    [Command(requiresAuthority = false)]
    private void CmdSpawnBoss(PlayerAvatar player)
    {
        if (spawnState == ESpawnState.None) // 아직 보스가 소환되지 않았다면
        {
            bool allReady = true;
            // Every registered PlayerSpawner must stand within 10 units of this spawner. If any is
            // farther away, nothing happens and the request can simply be sent again later.
            foreach (PlayerSpawner spawner in PlayerSpawner.MultiplayerList)
            {
                if (Vector2.Distance(this.transform.position, spawner.transform.position) > 10f)
                {
                    allReady = false;
                    break;
                }
            }

            if (allReady)
            {
                DungeonManager.Instance.ClearBossSkipVote();
                spawnState = ESpawnState.Spawned; // 보스가 소환되었음을 표시

                playerPrevent = true;
                // SpawnBoss must run first: the coroutine and RpcHelloBegin both use bossObject
                // and bossAI, which it assigns.
                SpawnBoss();
                currentEnterCoroutine = StartCoroutine(EnterEventCoroutineServerside(player, true));
                RpcHelloBegin(player.transform.position);
            }
        }
    }

    private void SpawnBoss()
    {
        Vector3 spawnPosition = transform.position + (Vector3)spawnOffset;
        GameObject bossObj = Instantiate(bossSocialID.avatarPrefab, spawnPosition, Quaternion.identity);
        NetworkServer.Spawn(bossObj);

        UnitAvatar newUnitAvatar = bossObj.GetComponent<UnitAvatar>();
        newUnitAvatar.showHPBarWhenDamaged = false;
        // Lowers canBeTarget by one for the intro. EnterEventCoroutineServerside raises it by one
        // again when the intro finishes unskipped.
        newUnitAvatar.NetworkcanBeTarget = (sbyte)(newUnitAvatar.canBeTarget - 1);
        // Mathf.Sign returns 1 for zero, so a defaultDirection of 0 faces right, like 1.
        newUnitAvatar.Aim(spawnPosition + Vector3.right * Mathf.Sign(defaultDirection));
        newUnitAvatar.SetRandomID(RandomID);

        int additionalPlayers = NetworkServer.connections.Count - 1;
        float hpAdditionalMultiplier = 0.9f;
        // Each extra player adds 90% of base HP. For example, with 3 connections: 2 × 0.9 = 1.8,
        // so 1000 becomes 2800.
        float hpMultiplier = additionalPlayers * hpAdditionalMultiplier;
        newUnitAvatar.NetworkmaxHp = newUnitAvatar.maxHp + newUnitAvatar.maxHp * hpMultiplier;
        // Reads maxHp back after the previous write, so bonuses compound. Continuing the example,
        // hpBonusPercent 50 gives 2800 × 1.5 = 4200.
        newUnitAvatar.NetworkmaxHp = newUnitAvatar.maxHp + newUnitAvatar.maxHp * (hpBonusPercent / 100f);

        newUnitAvatar.Networkhp = 0f;
        // Fractional damageBonusPercent is truncated by the int cast, for example 12.7 becomes 12.
        newUnitAvatar.AddCustomStat(ECustomStat.AllDamageBonus, (int)damageBonusPercent);
        // Flat extra damage bonus of 12 per additional player, for example 24 with three
        // connections.
        if (NetworkServer.connections.Count > 1) newUnitAvatar.AddCustomStat(ECustomStat.AllDamageBonus, 12 * (NetworkServer.connections.Count - 1));   // 다인던보스

        if (DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("FEROCIOUSCLAWS", out int ferociousClaws))
            newUnitAvatar.AddCustomStat(ECustomStat.AllDamageBonus, ferociousClaws);

        if (DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("TENACIOUSBODY", out int tenaciousBody))
            newUnitAvatar.NetworkmaxHp = newUnitAvatar.maxHp + newUnitAvatar.maxHp * ( tenaciousBody / 100f);

        // hp was zeroed above, and this runs only after every maxHp change, so the boss starts
        // from its final maximum.
        newUnitAvatar.HealPercent(100f);

        Vector2 lb = transform.position + (Vector3)playerPreventArea_lb;
        Vector2 rt = transform.position + (Vector3)playerPreventArea_rt;
        if (bossPreventAreaEnabled)
        {
            // The boss is held in the same rectangle as the players.
            newUnitAvatar.TopdownRigidbody.PreventPosition(1, lb, rt);
        }

        UnitAI_BossBasic newBossAI = newUnitAvatar.GetComponent<UnitAI_BossBasic>();

        if (DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("BOSSPATTERN", out int bossPattern))
        {
            // A missing BOSSPATTERN key (or no DungeonManager) lands in the else branch, so hard
            // patterns stay off unless the value is positive.
            newBossAI.NetworkhardPatternActivated = bossPattern > 0 ? true : false;

            IHardPatternUnit hardPatternUnit;
            if(newBossAI.TryGetComponent(out hardPatternUnit))
            {
                hardPatternUnit.HardPatternActivated = (bossPattern > 0 ? true : false);
            }
        }
        else
        {
            newBossAI.NetworkhardPatternActivated = false;
        }

        if (bossSocialID.npcRole)
        {
            newBossAI.SetSocialID(bossSocialID.name, bossSocialID.aName.key, bossSocialID.personality, bossSocialID.alignment, bossSocialID.npcRole.name, bossSocialID.proceduralMerchantType, bossSocialID.startingMoney, bossSocialID.startingItems);
        }
        else
        {
            newBossAI.SetSocialID(bossSocialID.name, bossSocialID.aName.key, bossSocialID.personality, bossSocialID.alignment, "", bossSocialID.proceduralMerchantType, bossSocialID.startingMoney, bossSocialID.startingItems);
        }

        // Hooks the death sequence: the AI calls ServerBeginBossDramaticDie and later
        // ServerEndBossDramaticDie, which carry the rest of the encounter.
        newBossAI.ActivateDramaticDie(environment, ServerBeginBossDramaticDie, ServerEndBossDramaticDie);

        // The boss stays inactive and invulnerable through the intro. The coroutine re-enables
        // both only after an unskipped intro.
        newBossAI.enabled = false;
        newBossAI.ignoreDifferentRoom = false;
        newUnitAvatar.StartInvulnerable();

        bossObject = newUnitAvatar;
        bossAI = newBossAI;
    }
    public void SetRandomID(int id)
    {
        RandomID = id;
    }

    [Server]
    private void ServerBeginBossDramaticDie()
    {
        // Called by the boss AI at the start of its death sequence. It clears any pending skip
        // vote, then starts the death cutscene on every client.
        DungeonManager.Instance.ClearBossSkipVote();
        RpcByeBegin();
    }
    [Server]
    private void ServerEndBossDramaticDie()
    {
        // Marks the fight over, which also stops the wipe check in Update. Clearing playerPrevent
        // makes clients release their confinement on the next frame.
        spawnState = ESpawnState.EndBattle;
        playerPrevent = false;
        GameObject sephiritePrefab = Resources.Load<GameObject>("Sephirite/" + sephiritePrefabResource);
        GameObject tabletSephiritePrefab = Resources.Load<GameObject>("Sephirite/" + tabletSephiritePrefabResource);
        GameObject dicePrefab = Resources.Load<GameObject>("Dice");
        GameObject sapphirePrefab = Resources.Load<GameObject>("Sapphire");

        // Counts reward prefabs that loaded, not rewards a given player gets. The layout slot
        // count is therefore the same for everyone, and a tablet gets slot 1 whenever a Sephirite
        // prefab exists.
        int totalRewardBoxAmounts = 0;
        if (sephiritePrefab) totalRewardBoxAmounts++;
        if (tabletSephiritePrefab) totalRewardBoxAmounts++;

        if (enableReward)
        {
            foreach (KeyValuePair<int, NetworkConnectionToClient> connectionPair in NetworkServer.connections)
            {
                GameObject playerObject = null;
                // A null connection or missing player leaves playerRandomValue at 0. The reward is
                // then seeded by RandomID alone and spawned without a player object.
                if(connectionPair.Value != null && connectionPair.Value.identity)
                {
                    playerObject = connectionPair.Value.identity.gameObject;
                }

                int playerRandomValue = 0;
                PlayerAvatar player = null;

                if (playerObject)
                {
                    player = playerObject.GetComponent<PlayerAvatar>();
                    playerRandomValue = player.RandomID;
                }
                
                if (sephiritePrefab)
                {
                    GameObject sephiriteObject = Instantiate(sephiritePrefab, transform.position + (Vector3)bossRewardPosition + (Vector3)BratavexUtility.GetDiceAlignedPoint(totalRewardBoxAmounts, 0) * 2.5f, Quaternion.identity);
                    // Per-player seed: the spawner's RandomID plus the player's. The tablet below
                    // adds 100 so the two rewards get different seeds.
                    sephiriteObject.GetComponent<Sephirite>().Initialize(RandomID + playerRandomValue);
                    NetworkServer.Spawn(sephiriteObject, playerObject);

                }
                // The tablet Sephirite is spawned only for players whose TABLET custom stat is
                // positive.
                if (tabletSephiritePrefab && player && player.GetCustomStat(ECustomStat.TABLET) > 0)
                {
                    GameObject sephiriteObject = Instantiate(tabletSephiritePrefab, transform.position + (Vector3)bossRewardPosition + (Vector3)BratavexUtility.GetDiceAlignedPoint(totalRewardBoxAmounts, sephiritePrefab ? 1 : 0) * 2.5f, Quaternion.identity);
                    sephiriteObject.GetComponent<Sephirite>().Initialize(RandomID + playerRandomValue + 100);
                    NetworkServer.Spawn(sephiriteObject, playerObject);
                }

                // 보스드랍 반복 횟수 추가 스탯
                int loopAmount = player ? player.GetCustomStatUnsafe("BOSSREWARDDICE") : 0;
               
                // Spawns one extra Dice per point of the BOSSREWARDDICE stat. With no player,
                // loopAmount is 0 and nothing is spawned.
                for (int i = 0; i < loopAmount; i++)
                {
                    GameObject diceObject = Instantiate(dicePrefab, transform.position + (Vector3)bossRewardPosition + (Vector3)Random.insideUnitCircle * 2f + new Vector3(0f, 0.125f), Quaternion.identity);
                    Dice dice = diceObject.GetComponent<Dice>();
                    dice.target = player;
                    dice.amount = 1;
                    dice.AddPhysicalForce(Random.insideUnitCircle * 5.4f, Random.Range(6f, 11f));
                    NetworkServer.Spawn(diceObject, playerObject);
                }
            }
        }

        if(sapphireRewardAmount > 0)
        {
            foreach (KeyValuePair<int, NetworkConnectionToClient> connectionPair in NetworkServer.connections)
            {
                GameObject playerObject = null;
                if (connectionPair.Value != null && connectionPair.Value.identity)
                {
                    playerObject = connectionPair.Value.identity.gameObject;
                }

                PlayerAvatar player = null;
                if (playerObject)
                {
                    player = playerObject.GetComponent<PlayerAvatar>();
                }

                // Sapphires are only spawned for players that also carry a PlayerSpawner. The same
                // amount is added to that spawner's sapphireInRun count.
                if (sapphirePrefab && sapphireRewardAmount > 0 && player && player.TryGetComponent(out PlayerSpawner playerSpawner))
                {
                    for(int i = 0; i < sapphireRewardAmount; i++)
                    {
                        GameObject diceObject = Instantiate(sapphirePrefab, transform.position + (Vector3)bossRewardPosition + (Vector3)Random.insideUnitCircle * 2f + new Vector3(0f, 0.125f), Quaternion.identity);
                        Dice dice = diceObject.GetComponent<Dice>();
                        dice.target = player;
                        dice.AddPhysicalForce(Random.insideUnitCircle * 5.4f, Random.Range(6f, 11f));
                        NetworkServer.Spawn(diceObject, playerObject);
                    }

                    playerSpawner.NetworksapphireInRun += sapphireRewardAmount;
                }
                
            }
        }

        //다인던일때 죽인놈이 죽어있으면 무조건 부활하게
        if (PlayerSpawner.MultiplayerList.Count > 1)
        {
            List<PlayerAvatar> deadPlayerAvatars = new List<PlayerAvatar>();
            bool noOnesAlive = true;
            foreach (KeyValuePair<int, NetworkConnectionToClient> connectionPair in NetworkServer.connections)
            {
                GameObject playerObject = null;
                if (connectionPair.Value != null && connectionPair.Value.identity)
                {
                    playerObject = connectionPair.Value.identity.gameObject;
                }

                if (playerObject)
                {
                    PlayerAvatar playerAvatar = playerObject.GetComponent<PlayerAvatar>();
                    if (playerAvatar)
                    {
                        if (!playerAvatar.IsDead)
                        {
                            noOnesAlive = false;
                        }
                        else
                        {
                            deadPlayerAvatars.Add(playerAvatar);
                        }
                    }
                }
            }

            if (!noOnesAlive && deadPlayerAvatars.Count > 0)
            {
                foreach (PlayerAvatar playerAvatar in deadPlayerAvatars)
                {
                    // Every dead player is revived with Revive(1f).
                    playerAvatar.Revive(1f);
                }
            }
        }

        // RpcByeEnd closes the death cutscene before RpcReward enables the chapter 3 reward object
        // on clients.
        RpcByeEnd();
        RpcReward();
    }

    [ClientRpc]
    private void RpcReward()
    {
        if (chapter3RewardObject)
        {
            chapter3RewardObject.SetActive(true);
        }
    }

    [ClientRpc]
    private void RpcStartBattle()
    {
        ClientOpenBossHPBar();
    }
    [ClientRpc]
    private void RpcStopBattle()
    {
        ClientCloseBossHPBar();
    }

    [ClientRpc] // boss battle start inference
    private void RpcHelloBegin(Vector3 position)
    {
        // Intro start on each client: stops the music, turns on PeaceMode, moves the local player
        // to the challenger's position and points the camera at the boss.
        SoundManager.Instance.StopBGM();

        CombatManager.Instance.PeaceMode = true;
        GameCamera.Instance.Observer.GetComponent<UnitAvatar>().ReqSetPosition(position);
        StartCoroutine(ClientSetBossTempTargetWhenSynced());
        UIManager.Instance.GetElement<UI_BossPanel>().Open(true);
        ClientOpenLetterbox();
    }

    private IEnumerator ClientSetBossTempTargetWhenSynced()
    {
        // The bossObject SyncVar can arrive after this RPC, so wait for it before aiming the camera.
        yield return new WaitUntil(() => bossObject != null);
        GameCamera.Instance.targetTracker.SetTempTarget(bossObject.transform);
    }

    [ClientRpc]
    private void RpcHelloEnd(bool skipped)
    {
        CombatManager.Instance.PeaceMode = false;
        GameCamera.Instance.targetTracker.ResetTempTarget();
        UIManager.Instance.GetElement<UI_BossPanel>().Close();
        ClientCloseLetterBox();
        SoundManager.Instance.PlayBGM(bossBgmEvent);
        // Records on each client that this boss has been met, keyed by the boss's SocialIDEntity
        // name.
        SaveManager.Current.SetBool("BossMet_" + bossSocialID.name, true);
    }

    [ClientRpc] // boss kill inference
    private void RpcByeBegin()
    {
        Debug.Log("보스 사망 연출 시작");
        // Clears the boundary restriction and follows the boss upward for the death cutscene. The
        // pause panel is closed because the letterbox also blocks pause from opening.
        GameCamera.Instance.targetTracker.ResetBoundaryRestriction(3);
        GameCamera.Instance.targetTracker.SetTempTarget(bossObject.transform, Vector2.up, 999f);
        if(UIManager.Instance.GetElement<UI_PausePanel>().IsOpened) 
            UIManager.Instance.GetElement<UI_PausePanel>().Close();
        UIManager.Instance.GetElement<UI_BossPanel>().Open(true);
        ClientOpenLetterbox();
    }

    [ClientRpc]
    private void RpcByeEnd()
    {
        Debug.Log("보스 사망 연출 종료");
        GameCamera.Instance.targetTracker.ResetTempTarget();
        UIManager.Instance.GetElement<UI_BossPanel>().Close();
        ClientCloseLetterBox();
        // Also closes the HP bar, so it is removed whether the battle ended by a kill or by
        // RpcStopBattle.
        ClientCloseBossHPBar();
    }

    #region boss stage letterbox
    [Client]
    private void ClientOpenLetterbox()
    {
        UIManager.Instance.GetElement<UI_EventLetterBox>().Open();
        // Opening and closing the letterbox are paired: pause is blocked while a cutscene runs and
        // allowed again when it closes.
        UIManager.Instance.SetAllowPausePanelOpening(false);
    }
    [Client]
    private void ClientCloseLetterBox()
    {
        UIManager.Instance.GetElement<UI_EventLetterBox>().Close();
        UIManager.Instance.SetAllowPausePanelOpening(true);
    }
    [Client]
    protected virtual void ClientOpenBossHPBar()
    {
        if (!bossHpBarPrefab) return;

        // The HP bar is created under the HUD root. Sibling index 0 makes it the first child, so
        // other HUD elements draw on top of it.
        bossHPBar = Instantiate(bossHpBarPrefab, UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.HUD).transform);
        if (bossHPBar != null)
        {
            bossHPBar.transform.SetSiblingIndex(0);

            bossHPBar.SetBossAI(bossAI);
            bossHPBar.Open();
            // Links the bar and the AI both ways so the bar can read the boss and the AI can
            // update it.
            bossAI.SetHpBar(bossHPBar);
        }
    }

    [Client]
    protected virtual void ClientCloseBossHPBar()
    {
        // Drops the reference after hiding, so a second close, for example after both a wipe and a
        // kill, does nothing.
        if (bossHPBar != null)
        {
            bossHPBar.Hide();
            bossHPBar = null;
        }
    }
    #endregion

    #region Boss enter LBCE (letterbox call event)
    private IEnumerator EnterEventCoroutineServerside(UnitAvatar challenger, bool isSkippable)
    {
        // Gives clients 0.5 s to receive RpcHelloBegin before the boss's entrance action starts.
        yield return new WaitForSeconds(0.5f);

        // skippable is true only while EnterAction runs, and skipped is reset for each intro.
        if (isSkippable) skippable = true; // use later
        skipped = false; // reset

        yield return bossAI.EnterAction(challenger);
        skippable = false; // make unskippable

        yield return new WaitForSeconds(0.15f);
        // If skipped became true during the intro, the unlock and battle start below are not run
        // here.
        if (!skipped)
        {
            // Undoes the minus one from SpawnBoss, so the boss can be targeted again.
            bossObject.NetworkcanBeTarget = (sbyte)(bossObject.canBeTarget + 1);

            RpcHelloEnd(false);

            bossAI.enabled = true;
            // Order matters: the AI and vulnerability come back before the HP bar opens on
            // clients.
            bossObject.StopInvulnerable();
            RpcStartBattle();
        }
        currentEnterCoroutine = null;
    }
    #endregion
    #endregion
}

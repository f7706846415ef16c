/*
 * Runs a combat area on the server and mirrors its player lock on clients. Each server frame,
 * Update first waits for the loading screen to fade. It then starts spawning, either when a player
 * enters the detect rectangle (ambush) or at once. StartSpawn seeds a System.Random from RandomID
 * and walks phases through NextPhase and NextSpawn, with one SpawnEnemy coroutine per spawn entry.
 * Update moves to the next phase when the clear rule is met, and after the last phase it marks the
 * area cleared once no spawned unit lives. In an ambush, entering players and their followers are
 * locked in, doors closed and traps armed until clearing undoes all three.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using TMPro;

using Mirror;

using FMODUnity;

using Pathfinding;

public class RandomEnemyPhaseSpawner : NetworkAreaProp, IRandomID
{
	public bool assignAggressiveGreeting;

	/// <summary>
	/// Starts at -1 and seeds spawnSeed in StartSpawn, so the same ID replays the same positions,
	/// enemy choices and rolls; SetRandomID must run before StartSpawn to change the sequence.
	/// </summary>
	public int RandomID { get; private set; } = -1;

	[Header("Spawn Process")]
	public bool enableSpawn = true;
	public MonsterSpawnPhases spawnPhases = new();
	public bool spawnOnStart = true;
	/// <summary>
	/// -1 means no phase is running: either before StartSpawn or after the last phase ended.
	/// </summary>
	private int currentSpawnPhaseIdx = -1;
	/// <summary>
	/// -1 means every spawn entry of the current phase has started, which makes Update test the
	/// phase's clear rule instead of starting another entry.
	/// </summary>
	private int currentEnemyIdx = -1;
	private Timer waitTimer = new(0);
	/// <summary>
	/// Holds every unit spawned across all phases, dead or destroyed ones included; counts skip
	/// those, and the list empties only when the area clears.
	/// </summary>
	private List<UnitAvatar> spawned = new();

	[Header("Spawn Seed")]
	System.Random spawnSeed;

	[Header("Unit Die AddOns")]
	public GameObject dynamiteAddOn;

	[Header("Door on server")]
	private List<RoomDoor> roomDoors = new();

	[Header("Trabs on server")]
	private List<ITrap> traps = new();

	[Header("Detect&Prevent Area")]
	[SyncVar]
	public Vector2 detectArea_lb;
	public Vector2 NetworkdetectArea_lb { get => detectArea_lb; set => detectArea_lb = value; }
	[SyncVar]
	public Vector2 detectArea_rt;
	public Vector2 NetworkdetectArea_rt { get => detectArea_rt; set => detectArea_rt = value; }
	/// <summary>
	/// Set true by StartSpawn and false on clearing; clients use it to decide whether to lock their
	/// observed player.
	/// </summary>
	[SyncVar]
	public bool playerPrevent;
	public bool NetworkplayerPrevent { get => playerPrevent; set => playerPrevent = value; }
	/// <summary>
	/// Client-local flag so the lock is applied once, released once, and undone in OnDestroy.
	/// </summary>
	bool hasPlayerPrevented = false;

	[Header("Server Challengers")]
	List<PlayerAvatar> challengers = new();

	[Header("Spawn Area")]
	public Vector2 spawnArea_lb;
	public Vector2 spawnArea_rt;
	[SyncVar]
	public bool isSpawned;
	public bool NetworkisSpawned { get => isSpawned; set => isSpawned = value; }
	/// <summary>
	/// True from StartSpawn until NextPhase runs past the last phase; while it is false and
	/// isSpawned is true, Update only waits for the survivors to die.
	/// </summary>
	bool spawning = false;

	[SyncVar]
	public bool isCleared;
	public bool NetworkisCleared { get => isCleared; set => isCleared = value; }
	public string minimapElementName_Cleared = "BattleArea_Cleared";

	public string hardBattleParameter = "";

	[Header("Alert")]
	public GameObject alertObject;
	public StudioEventEmitter alertSountEvent;

	[Header("Spawn Bonus")]
	public int expBonus;
	public float additionalHPPercent;
	public float additionalAtkPercent;
	public int additionalDefense;
	public int additionalUnitCountLimit;

	public event Action OnClear;
	private bool isSpawnCoroutineRunning = false;
	private bool doorClosed = false;
	private bool trapsAvailable = false;

	/// <summary>
	/// When this client still holds the lock on its observer, the lock is released so destroying
	/// the area can't leave the player confined; OnClear subscribers are dropped.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();

		if (hasPlayerPrevented && GameCamera.Instance)
		{
			var player = GameCamera.Instance.Observer;
			if (player)
			{
				player.TopdownRigidbody.ResetPreventPosition(1);
			}
		}
		OnClear = null;
	}

	void OnDrawGizmos()
	{
		Gizmos.color = Color.red;
		Gizmos.DrawWireCube((spawnArea_lb + spawnArea_rt) / 2, spawnArea_rt - spawnArea_lb);
		Gizmos.color = Color.yellow;
		Gizmos.DrawWireCube((detectArea_lb + detectArea_rt) / 2, detectArea_rt - detectArea_lb);
	}

	void Update()
	{
		if (isServer && enableSpawn)
		{
			if (isSpawned && !isCleared && spawnPhases.ambush)
			{
				// prevent player
				foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
				{
					if (conn.identity)
					{
						var player = conn.identity.GetComponent<PlayerAvatar>();
						// A locked challenger who dies gets released along with their followers
						// and leaves the list, so a revive re-enters through the branch below.
						if (challengers.Contains(player))
						{
							if (player.IsDead)
							{
								Debug.Log($"{player} 전투 에어리어에 정착 해제");
								player.StopBattle();
								foreach(var unit in player.followers)
								{
									if (unit)
									{
										unit.TopdownRigidbody.ResetPreventPosition(1);
									}
								}
								challengers.Remove(player);
							}
						}
						else
						{
							// A living player found inside the detect rectangle becomes a
							// challenger, and each follower is moved next to them before being
							// locked.
							if (player && !player.IsDead)
							{
								var playerPosition = player.transform.position;
								if (playerPosition.x >= detectArea_lb.x && playerPosition.y >= detectArea_lb.y && playerPosition.x <= detectArea_rt.x && playerPosition.y <= detectArea_rt.y)
								{
									player.StartBattle();
									foreach(var unit in player.followers)
									{
										if (unit)
										{
											float size = 0;
											if (unit.TopdownActor)
											{
												size = unit.TopdownActor.size.x;
											}
											Vector3 teleportPosition;
											// Tries up to 100 random directions at distance size
											// plus 0.25 to 0.5. A spot is accepted only when a ray
											// from the player (0.75 * size longer) hits no blocker
											// and a circle of radius 0.75 * size there overlaps
											// nothing. For size 1 the distance is 1.25 to 1.5 and
											// the circle radius 0.75.
											int tryAttempts = 100;
											do
											{
												Vector3 offset = UnityEngine.Random.insideUnitCircle;
												teleportPosition = player.transform.position + offset.normalized * (size + UnityEngine.Random.Range(0.25f, 0.5f));
												var direction = teleportPosition - player.transform.position;
												var canTuringHereWhenRaycasting = Physics2D.RaycastNonAlloc(player.transform.position, direction.normalized, hits, direction.magnitude + size * 0.75f, CombatManager.BlockCharacterLayerMask) == 0;
												var noOveralapWhenCliding = Physics2D.CircleCastNonAlloc(teleportPosition, size * 0.75f, Vector2.zero, hits, Mathf.Infinity, CombatManager.BlockCharacterLayerMask) == 0;
												if (canTuringHereWhenRaycasting && noOveralapWhenCliding)
												{
													break;
												}
												tryAttempts--;
											}
											while (tryAttempts > 0);

											// After all attempts fail, the follower lands on the
											// player's own position.
											if (tryAttempts == 0)
											{
												teleportPosition = player.transform.position;
											}
											unit.ReqSetPosition(teleportPosition);
											// The lock bounds are the detect rectangle shrunk by
											// 1.125 per side, e.g. (0,0)-(10,8) gives
											// (1.125,1.125)-(8.875,6.875); enemies and client
											// players use the same bounds.
											unit.TopdownRigidbody.PreventPosition(1, detectArea_lb + new Vector2(1.125f, 1.125f), detectArea_rt - new Vector2(1.125f, 1.125f));
										}
									}
									challengers.Add(player);
								}
							}
						}
					}
				}

				// doorClosed makes this run once per ambush, and the else branch reopens the doors
				// only if they were closed here.
				if (!doorClosed)
				{
					doorClosed = true;
					// close door
					foreach(var door in roomDoors)
					{
						if (door)
						{
							door.Close();
						}
					}
				}

				if (!trapsAvailable)
				{
					foreach(var trap in traps)
					{
						trap.SetAvailable(true);
					}
					trapsAvailable = true;
				}
			}
			else
			{
				// Walks backwards because RemoveAt shifts later entries; this branch also runs
				// every frame before any ambush, when the list is simply empty.
				for (int i = challengers.Count - 1; i >= 0; i--)
				{
					Debug.Log($"{challengers[i]} 전투 에어리어에 정착 해제");
					challengers[i].StopBattle();
					challengers[i].OnEndSpawnerBattle?.Invoke();
					foreach(var unit in challengers[i].followers)
					{
						if (unit)
						{
							unit.TopdownRigidbody.ResetPreventPosition(1);
						}
					}
					challengers.RemoveAt(i);
				}

				if (doorClosed)
				{
					doorClosed = false;
					// open door
					foreach(var door in roomDoors)
					{
						if (door)
						{
							door.Open();
						}
					}
				}

				if (trapsAvailable)
				{
					foreach(var trap in traps)
					{
						trap.SetAvailable(false);
					}
					trapsAvailable = false;
				}
			}

			if (!isSpawned)
			{
				// No spawning starts while the loading screen is still visible (alpha above 0.01).
				if (ScreenFader.Instance && ScreenFader.Instance.loadingScreenImage.alpha > 0.01f) return;
				if (spawnPhases.ambush)
				{
					foreach (NetworkConnectionToClient conn in NetworkServer.connections.Values)
					{
						if (conn.identity && conn.identity.TryGetComponent(out PlayerAvatar player))
						{
							var playerPosition = conn.identity.transform.position;
							if (playerPosition.x >= detectArea_lb.x && playerPosition.y >= detectArea_lb.y && playerPosition.x <= detectArea_rt.x && playerPosition.y <= detectArea_rt.y)
							{
								// Only the client of the player who triggered the ambush gets the
								// alert.
								TargetAmbush(player.connectionToClient);
								StartSpawn();
								break;
							}
						}
					}
				}
				else
				{
					// A non-ambush area with spawnOnStart begins on the first server frame after
					// the fade.
					if (spawnOnStart) StartSpawn();
				}
			}
			else if (!spawning)
			{
				// isCleared makes the clearing below run once, since isSpawned stays true
				// afterwards.
				if (isCleared) return;
				int spawnedCount = 0;
				foreach (var unit in spawned)
				{
					if (unit && !unit.IsDead)
					{
						spawnedCount++;
					}
				}

				// Clearing turns off the synced lock flag and sets isCleared, and on the next
				// frame the branch above releases challengers, opens doors and disarms traps.
				if (spawnedCount == 0)
				{
					NetworkplayerPrevent = false;
					NetworkisCleared = true;

					OnClear?.Invoke();
					spawned.Clear();

					NetworkisMapElementUsed = true;
				}
			}
			else
			{
				// Stops here when no phase is active.
				if (currentSpawnPhaseIdx == -1)
				{
					return;
				}
				if (currentEnemyIdx == -1)
				{
					var clear = false;

					int spawnedCount = 0;
					foreach (var unit in spawned)
					{
						if (unit && !unit.IsDead)
						{
							spawnedCount++;
						}
					}
					var clearType = spawnPhases.phases[currentSpawnPhaseIdx].clearType;
					switch (clearType)
					{
						case SpawnPhaseClearType.CLEAR:
							clear = spawnedCount == 0;
							break;
						case SpawnPhaseClearType.FEWREMAINING:
							{
								int max = 0;
								foreach (var spawnData in spawnPhases.phases[currentSpawnPhaseIdx].spawnDatas)
								{
									max += spawnData.count;
								}
								// The threshold is 20% of the phase's total count, rounded,
								// clamped to 1..4: a total of 7 gives 1.4, so 1 survivor is
								// allowed; 30 gives 6, clamped to 4.
								clear = spawnedCount <= Mathf.Clamp(Mathf.RoundToInt(max * 0.2f), 1, 4);
							}
							break;
					}

					if (clear)
					{
						NextPhase();
					}
				}
				else if (!isSpawnCoroutineRunning)
				{
					// Starts the phase's next spawn entry only after the previous coroutine has
					// finished all its units and its appearance wait.
					NextSpawn();
				}
			}
		}

		if (isClient)
		{
			if (GameCamera.Instance)
			{
				var player = GameCamera.Instance.Observer;
				if (player)
				{
					// The client locks its observed player only when they are inside the rectangle
					// as the lock begins; a player outside stays free. The lock is released when
					// the flag drops or the player dies.
					if (playerPrevent && !player.IsDead)
					{
						var playerPosition = player.transform.position;
						if (playerPosition.x >= detectArea_lb.x && playerPosition.y >= detectArea_lb.y && playerPosition.x <= detectArea_rt.x && playerPosition.y <= detectArea_rt.y)
						{
							if (!hasPlayerPrevented)
							{
								player.TopdownRigidbody.PreventPosition(1, detectArea_lb + new Vector2(1.125f, 1.125f), detectArea_rt - new Vector2(1.125f, 1.125f));
								hasPlayerPrevented = true;
							}
						}
					}
					else
					{
						if (hasPlayerPrevented)
						{
							player.TopdownRigidbody.ResetPreventPosition(1);
							hasPlayerPrevented = false;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Runs only on the client owning the given connection.
	/// </summary>
	[TargetRpc]
	void TargetAmbush(NetworkConnectionToClient conn)
	{
		if (UIManager.Instance)
		{
			UIManager.Instance.GetElement<UI_BattleAlert>().AmbushAlert();
		}
	}

	/// <summary>
	/// Written through the SyncVar setters so clients get the bounds; the spawn area is plain and
	/// used only by the server.
	/// </summary>
	public void InitializeDetectArea(Vector2 lb, Vector2 rt)
	{
		NetworkdetectArea_lb = lb;
		NetworkdetectArea_rt = rt;
	}

	public void InitializeSpawnArea(Vector2 lb, Vector2 rt)
	{
		spawnArea_lb = lb;
		spawnArea_rt = rt;
	}

	[Server]
	public void AddDoors(IEnumerable<RoomDoor> d)
	{
		// Appends without removing duplicates; null doors are skipped when closing and opening.
		roomDoors.AddRange(d);
	}

	[Server]
	public void AddTraps(IEnumerable<ITrap> d)
	{
		traps.AddRange(d);
	}

	[Server]
	public void StartSpawn()
	{
		// With no phases, nothing changes and isSpawned stays false, so Update calls this again
		// every frame.
		if (spawnPhases.phases.Count == 0)
		{
			return;
		}
		// Re-seeding on every start makes each run of this spawner draw the same sequence.
		spawnSeed = new System.Random(RandomID);
		NetworkplayerPrevent = true;
		NetworkisSpawned = true;
		spawning = true;
		currentSpawnPhaseIdx = -1;
		NextPhase();
	}

	public void SetRandomID(int id)
	{
		RandomID = id;
	}

	void NextPhase()
	{
		// Advancing past the last phase ends spawning; Update then switches to the all-dead check.
		currentSpawnPhaseIdx++;
		currentEnemyIdx = -1;
		if (currentSpawnPhaseIdx >= spawnPhases.phases.Count)
		{
			spawning = false;
			currentSpawnPhaseIdx = -1;
		}
		else
		{
			NextSpawn();
		}
	}

	void NextSpawn()
	{
		// Moving past the last spawn entry sets -1 so Update checks the clear rule; otherwise the
		// running flag keeps Update from starting a second coroutine.
		currentEnemyIdx++;
		if (currentEnemyIdx >= spawnPhases.phases[currentSpawnPhaseIdx].spawnDatas.Count)
		{
			currentEnemyIdx = -1;
		}
		else
		{
			isSpawnCoroutineRunning = true;
			StartCoroutine(SpawnEnemy());
		}
	}

	/// <summary>
	/// Base cap on living enemies, looked up with player count minus one: one player gives 5, four
	/// give 7.
	/// </summary>
	static int[] MultiplayerLimit = new int[9] { 5, 5, 6, 7, 7, 8, 9, 10, 11 };

	/// <summary>
	/// Shared result buffer for the non-alloc casts in Update; only the hit count is read.
	/// </summary>
	RaycastHit2D[] hits = new RaycastHit2D[20];
	IEnumerator SpawnEnemy()
	{
		var data = spawnPhases.phases[currentSpawnPhaseIdx].spawnDatas[currentEnemyIdx];
		
		// Only the very first entry of an ambush, when an alert object exists, waits 1.38 s before
		// spawning.
		if (spawnPhases.ambush && currentSpawnPhaseIdx == 0 && currentEnemyIdx == 0 && alertObject)
		{
			yield return new WaitForSeconds(1.38f);
		}

		for (int i = 0; i < data.count; i++)
		{
			// Waits frame by frame until living enemies drop below the cap, so each unit spawns
			// only when there is room.
			while (true)
			{
				int unitCount = 0;
				foreach (var unit in spawned)
				{
					if (unit && !unit.IsDead)
					{
						unitCount++;
					}
				}
				int countLimit = MultiplayerLimit.SafeRandomAccess(PlayerSpawner.MultiplayerList.Count - 1) + additionalUnitCountLimit;
				if (DungeonManager.Instance && DungeonManager.Instance.hardModeEnvironment.TryGetValue("PROLIFERATE", out var priceDiff50))
				{
					// Adds ceil(cap * value / 100 * 1.5): a cap of 7 with value 50 gives 5.25,
					// rounded up to 6, for a cap of 13.
					int proliferateAdditional = Mathf.CeilToInt(countLimit * (priceDiff50 / 100f) * 1.5f);
					countLimit += proliferateAdditional;
				}
				if (unitCount >= countLimit)
				{
					yield return null;
					continue;
				}
				break;
			}
			Vector2 squareSize = spawnArea_rt - spawnArea_lb;
			Vector2 startPosition = spawnArea_lb;
			do
			{
				// A seeded point inside the spawn rectangle; a blocked point is retried on the
				// next frame with fresh draws.
				Vector2 position = new Vector2((float)spawnSeed.NextDouble() * squareSize.x, (float)spawnSeed.NextDouble() * squareSize.y);

				if (!Physics2D.CircleCast(startPosition + position, 1.5f, Vector2.zero, 0, CombatManager.BlockCharacterLayerMask))
				{
					bool autoAppear = true;
					if (!spawnPhases.ambush && currentSpawnPhaseIdx == 0) // 어싸인 시스템을 쓰지 않고 첫 웨이브면
					{
						autoAppear = false;
					}
					var spawnedEntity = data.spawnEntity.Spawn(spawnSeed.Next(0, data.spawnEntity.spawnTargets.Length), startPosition + position, transform.parent, autoAppear);
					var enemy = spawnedEntity.GetComponent<UnitAI_NewBasic>();
					// AddOns
					if (autoAppear && data.spawnEntity.apperance)
					{
						AvatarSpawn_Apperance apperance = DungeonManager.Instance.FindApperanceData(data.spawnEntity.apperance.name);
						if (apperance)
						{
							apperance.ApperanceInitialize(enemy);
							StartCoroutine(apperance.Appear(enemy));
						}
					}

					// Stats are changed after NetworkServer.Spawn through the Network setters so
					// the SyncVars reach clients.
					NetworkServer.Spawn(spawnedEntity.gameObject);

					// Each HP step below multiplies the already raised maxHp: 100 with 20% gives
					// 120, MORE_HP makes it 156, and the four-player step adds 10% more.
					spawnedEntity.NetworkmaxHp = spawnedEntity.maxHp + spawnedEntity.maxHp * (additionalHPPercent / 100);
					spawnedEntity.Networkattack = spawnedEntity.attack + (int)(spawnedEntity.attack * additionalAtkPercent / 100);
					spawnedEntity.AddCustomStat(ECustomStat.DamageReduction, additionalDefense);

					if (HardModeManager.Instance.IsHardMode)
					{
						if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("FEROCIOUSCLAWS", out var fero)) // 맹렬한 발톱
						{
							spawnedEntity.AddCustomStat(ECustomStat.AllDamageBonus, fero);
						}
						if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("TENACIOUSBODY", out var tena)) // 끈질긴 몸
						{
							spawnedEntity.NetworkmaxHp = spawnedEntity.maxHp + spawnedEntity.maxHp * (tena / 100f);
						}
						if (DungeonManager.Instance.hardModeEnvironment.TryGetValue("AGILECLAWS", out var agile)) // 기민한 발톱
						{
							spawnedEntity.AddCustomStat(ECustomStat.AttackSpeed, agile);
							spawnedEntity.NetworkmoveSpeedMultiplier = spawnedEntity.moveSpeedMultiplier + agile * 0.01f;
						}
					}

					// 구속문제로 인한 외압
					if (hardBattleParameter == "MORE_HP")
					{
						spawnedEntity.NetworkmaxHp = spawnedEntity.maxHp + spawnedEntity.maxHp * 0.3f;
					}
					else if (hardBattleParameter == "MORE_DMG")
					{
						spawnedEntity.Networkattack = spawnedEntity.attack + (int)(spawnedEntity.attack * 0.15f);
					}

					var playerNumber = NetworkServer.connections.Count;
					// Player count is the number of server connections, so each connection beyond
					// the first adds the configured HP and damage bonus once.
					int additional = playerNumber - 1;
					if (playerNumber > 1)
					{
						spawnedEntity.NetworkmaxHp = spawnedEntity.maxHp + spawnedEntity.maxHp * (KeywordDatabase.GetConstValue("miniEnemyBonusHpByPlayerNumber") / 100f) * additional;
						spawnedEntity.AddCustomStat(ECustomStat.AllDamageBonus, KeywordDatabase.GetConstValue("miniEnemyBonusDamageByPlayerNumber") * additional);
					}
					if (playerNumber >= 4) // 4인 멀티부터 - 10% 더 hp 강화
					{
						spawnedEntity.NetworkmaxHp = spawnedEntity.maxHp + spawnedEntity.maxHp * 0.1f;
					}

					// 테스트 모드
					if (PlayerInputController.Instance && PlayerInputController.Instance.isTestMode)
					{
						var hpMultiplier = DungeonManager.Instance.dungeonEnvironment.GetValueOrDefault("TEST_EnemyHpMultiplier", 0);
						spawnedEntity.NetworkmaxHp = spawnedEntity.maxHp + spawnedEntity.maxHp * (hpMultiplier / 100f);
					}

					// Heals to full after all max-HP changes so current HP matches the final
					// maximum.
					spawnedEntity.HealPercent(100, true);
					// Consumes the seeded generator, so it shifts every later spawn draw.
					spawnedEntity.SetRandomID(spawnSeed.Next());

					spawnedEntity.TopdownRigidbody.PreventPosition(1, detectArea_lb + new Vector2(1.125f, 1.125f), detectArea_rt - new Vector2(1.125f, 1.125f));
					if (hardBattleParameter == "DYNAMITE")
					{
						Instantiate(dynamiteAddOn, spawnedEntity.transform).GetComponent<UnitAddon_CreateBulletOnDie>().Initialize(spawnedEntity);
					}

					int superArmorPercent = data.spawnEntity.superArmorPercent;

					if (hardBattleParameter == "SUPERARMOR")
					{
						// Adds 50 percentage points for about one enemy in three; the draw comes
						// from the seeded generator.
						if (spawnSeed.NextDouble() < 0.33333f)
						{
							superArmorPercent += 50;
						}
					}

					// The super armor amount is a share of final max HP: 300 HP at 20% gives 60.
					spawnedEntity.TurnOnSuperArmor(spawnedEntity.MaxHp * superArmorPercent / 100f);
					spawnedEntity.hideCorpseAfterDead = true;

					DropItemOnDie drop = spawnedEntity.GetComponent<DropItemOnDie>();
					if (drop)
					{
						drop.randomDropMoneyPercent = data.moneyDropPercent;
						drop.SetEXPBonus(expBonus, 0);
					}

					// Added only after setup, so the cap and clear checks count it from now on.
					spawned.Add(spawnedEntity);

					if (data.spawnEntity.canHaveSocialId)
					{
						// The name comes from the seeded generator, while the Guid is new on every
						// run and the greeting is picked without the seed.
						var rndName = data.spawnEntity.randomNames.GetRandom(spawnSeed);
						enemy.SetSocialID(Guid.NewGuid().ToString(), rndName.key, EPersonality.Aggressive, EFactionAlignment.Neutral, "", EProceduralMerchantType.None, 0, null);
						if (assignAggressiveGreeting)
						{
							enemy.SetAggressiveGreeting(data.spawnEntity.randomAggressiveGreetings.GetRandom());
						}
					}

					// Spaces units of one entry 0.1 s apart.
					yield return new WaitForSeconds(0.1f);
					break;
				}
				yield return null;
			}
			while (true);
		}
		// Holds the running flag through the appearance time, so the next entry or the phase check
		// waits for it.
		if (data.spawnEntity.apperance)
		{
			yield return new WaitForSeconds(data.spawnEntity.apperance.GetApperanceWaitTime());
		}

		isSpawnCoroutineRunning = false;
	}
}

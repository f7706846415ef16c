/*
 * Runs the boss's attacks on the server while it has a target. Each AI update ticks a missile
 * timer, which runs 1.2 times as fast in the hard phase, and on the update after it fires lays one
 * barrage of delayed missiles along lines through the hand area or the boss zone. Separately,
 * whenever head and hand are both idle, a timer picks the next id from a shuffled list and starts
 * that head or hand attack. Queued error messages and the dying message become speech bubbles,
 * built on every client through a ClientRpc and written to the game log.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class UnitAI_ArmadilloGolem : UnitAI_NewBasic
{
	/// <summary>
	/// Ticks only while head and hand are both idle, because the update call sits last in a
	/// short-circuited condition.
	/// </summary>
	private Timer handPatternTimer = new Timer(2.12f);

	/// <summary>
	/// In the hard phase it gets deltaTime times 1.2, so 5 seconds becomes about 4.17.
	/// </summary>
	public Timer missileTimer = new Timer(5f);

	/// <summary>
	/// Each missile's delay is this plus its step offset; the second delay argument passed is only
	/// the step offset.
	/// </summary>
	public float missileWarning = 1.5f;

	public float missileGap = 1f;

	public float missileFireInterval = 0.3f;

	public float missileError = 0.3f;

	/// <summary>
	/// Holds pattern ids 0, 0, 1, 2 and 3, so stomp (id 0) comes up twice per round.
	/// </summary>
	private List<int> randomPatternForRoundRobin = new List<int>();

	public bool hardPatternActivated;

	public BossEnvironment_MadArmadillo armadilloEnvironment;

	[Header("ArmadilloGolem")]
	public UI_SpeechBubble_NonPool speechBubblePrefab;

	public LocalizedString[] errorMessages;

	public LocalizedString errorMessage_DramaticDying;

	/// <summary>
	/// Set when the missile timer fires, so the barrage is built on the following update, after the
	/// zone direction and start sound.
	/// </summary>
	private bool missileLaunch;

	private Unit_ArmadilloGolem golem;

	private Vector2 handAreaTopRight;

	private Vector2 handAreaBottomLeft;

	private Timer sayErrorMessageTimer = new Timer(0.5f);

	private int errorMessageIndex;

	private bool readySayErrorMessage;

	protected override void Awake()
	{
		base.Awake();
		// Default hand area is 16 wide (x from -8 to +8) and spans y from -10 to -1 around the
		// spawn point, until SetArea replaces it.
		handAreaBottomLeft = (Vector2)base.transform.position + new Vector2(-8f, -10f);
		handAreaTopRight = (Vector2)base.transform.position + new Vector2(8f, -1f);
		RestockPatterns();
		Avatar.ForceDie();
		golem = GetComponent<Unit_ArmadilloGolem>();
	}

	public override void OnStartServer()
	{
		base.OnStartServer();
		Avatar.Networkhp = 0f;
	}

	protected override void OnAIUpdate_FoundEnemy()
	{
		base.OnAIUpdate_FoundEnemy();
		// The message timer advances only while a message is pending; the index was bounds-checked
		// when SayErrorMessage set the flag.
		if (readySayErrorMessage && sayErrorMessageTimer.Update(Time.deltaTime))
		{
			CreateInstantSpeechBubble(errorMessages[errorMessageIndex].key, false, 2.5f, null);
			errorMessageIndex++;
			readySayErrorMessage = false;
		}
		if (!missileLaunch)
		{
			float speedMultiplier = 1f;
			if (hardPatternActivated)
			{
				speedMultiplier = 1.2f;
			}
			if (missileTimer.Update(Time.deltaTime * speedMultiplier))
			{
				missileLaunch = true;
				// Integer Range excludes the maximum, so this is 0 or 1.
				golem.SetMissileZoneDir(UnityEngine.Random.Range(0, 2));
				golem.PlayMissileStartSound();
			}
		}
		else
		{
			int missilePattern = 0;
			// Patterns 1 and 2 read the environment's zone bounds, so without an environment only
			// pattern 0 is used.
			if (hardPatternActivated && armadilloEnvironment != null)
			{
				missilePattern = UnityEngine.Random.Range(0, 3);
			}
			if (missilePattern == 0)
			{
				Vector3 targetPos = base.CurrentTarget.transform.position;
				// The x offset sign is the product of two signs, one for the right half and one
				// for the upper half. A target right of centre and below the middle gets -1, so
				// the origin is 2 to 6 units left of the target and 5 units above the area's top.
				Vector3 launchOrigin = new Vector3(targetPos.x + UnityEngine.Random.Range(2f, 6f) * (((targetPos.x > (handAreaBottomLeft.x + handAreaTopRight.x) / 2f) ? 1 : (-1)) * ((!(targetPos.y > (handAreaBottomLeft.y + handAreaTopRight.y) / 2f)) ? (-1) : 1)), handAreaTopRight.y + 5f);
				Vector3 dir = (targetPos - launchOrigin).normalized;
				Vector3 start = targetPos;
				// Steps back up the line from the target until it leaves the area (top minus 2, or
				// either side), so the line enters from the edge and passes through the target.
				while (start.y < handAreaTopRight.y - 2f && start.x >= handAreaBottomLeft.x && start.x <= handAreaTopRight.x)
				{
					start += -dir * missileGap;
				}
				int missileCount = 0;
				// At most 20 / missileGap steps (20 at gap 1), stopping once a point falls to or
				// below the area's bottom.
				for (float distance = 0f; distance < 20f; distance += missileGap)
				{
					Vector3 missilePos = start + dir * distance;
					if (!(missilePos.y <= handAreaBottomLeft.y))
					{
						// With warning 1.5 and interval 0.3, the third missile (count 2) gets
						// delay 2.1 and a step offset of 0.6, so missiles sweep along the line.
						float delay = missileWarning + missileFireInterval * (float)missileCount;
						golem.LaunchMissile(missilePos + (Vector3)UnityEngine.Random.insideUnitCircle * missileError, delay, delay - missileWarning, missileWarning);
						missileCount++;
						continue;
					}
					break;
				}
			}
			else if (missilePattern == 1)
			{
				float zoneLeft = armadilloEnvironment.transform.position.x + armadilloEnvironment.bossZoneLeftSide;
				float zoneRight = armadilloEnvironment.transform.position.x + armadilloEnvironment.bossZoneRightSide;
				float zoneTop = armadilloEnvironment.transform.position.y + armadilloEnvironment.bossZoneTopSide;
				float zoneBottom = armadilloEnvironment.transform.position.y + armadilloEnvironment.bossZoneBottomSide;
				Vector3 targetPos = base.CurrentTarget.transform.position;
				Vector3 launchOrigin = new Vector3(targetPos.x + UnityEngine.Random.Range(2f, 6f) * (((targetPos.x > (handAreaBottomLeft.x + handAreaTopRight.x) / 2f) ? 1 : (-1)) * ((!(targetPos.y > (handAreaBottomLeft.y + handAreaTopRight.y) / 2f)) ? (-1) : 1)), handAreaTopRight.y + 5f);
				Vector3 dir = (targetPos - launchOrigin).normalized;
				Vector3 start = targetPos;
				while (start.y < handAreaTopRight.y - 2f && start.x >= handAreaBottomLeft.x && start.x <= handAreaTopRight.x)
				{
					start += -dir * missileGap;
				}
				int missileCount = 0;
				for (float distance = 0f; distance < 20f; distance += missileGap)
				{
					float delay = missileWarning + missileFireInterval * (float)missileCount;
					Vector3 linePos = start + dir * distance;
					if (linePos.y <= handAreaBottomLeft.y)
					{
						break;
					}
					// The line's own points are skipped (i starts at 1); four copies on each side,
					// 3.6 apart with tiny y jitter, are fired only inside the boss zone and share
					// that step's delay.
					for (int i = 1; i < 5; i++)
					{
						Vector3 missilePos = linePos + new Vector3((float)(-i) * 3.6f, UnityEngine.Random.Range(0f, 1f / 16f));
						if (missilePos.x >= zoneLeft && missilePos.x <= zoneRight && missilePos.y <= zoneTop && missilePos.y >= zoneBottom)
						{
							golem.LaunchMissile(missilePos + (Vector3)UnityEngine.Random.insideUnitCircle * missileError, delay, delay - missileWarning, missileWarning);
						}
					}
					for (int j = 1; j < 5; j++)
					{
						Vector3 missilePos = linePos + new Vector3((float)j * 3.6f, UnityEngine.Random.Range(0f, 1f / 16f));
						if (missilePos.x >= zoneLeft && missilePos.x <= zoneRight && missilePos.y <= zoneTop && missilePos.y >= zoneBottom)
						{
							golem.LaunchMissile(missilePos + (Vector3)UnityEngine.Random.insideUnitCircle * missileError, delay, delay - missileWarning, missileWarning);
						}
					}
					missileCount++;
				}
			}
			else
			{
				float zoneLeft = armadilloEnvironment.transform.position.x + armadilloEnvironment.bossZoneLeftSide;
				float zoneRight = armadilloEnvironment.transform.position.x + armadilloEnvironment.bossZoneRightSide;
				float zoneTop = armadilloEnvironment.transform.position.y + armadilloEnvironment.bossZoneTopSide;
				float zoneBottom = armadilloEnvironment.transform.position.y + armadilloEnvironment.bossZoneBottomSide;
				float zoneCenterX = armadilloEnvironment.transform.position.x + (armadilloEnvironment.bossZoneLeftSide + armadilloEnvironment.bossZoneRightSide) / 2f;
				int missileCount = 0;
				Vector2 firstDir;
				Vector2 secondDir;
				Vector2 firstStart;
				Vector2 secondStart;
				// A 50/50 choice between an X of diagonals from the top corners, and a vertical
				// line down the centre crossed by a horizontal line at the target's height.
				if (UnityEngine.Random.Range(0f, 100f) >= 50f)
				{
					firstDir = new Vector2(zoneRight - zoneLeft, zoneBottom - zoneTop).normalized;
					secondDir = new Vector2(zoneLeft - zoneRight, zoneBottom - zoneTop).normalized;
					firstStart = new Vector2(zoneLeft, zoneTop);
					secondStart = new Vector2(zoneRight, zoneTop);
				}
				else
				{
					firstDir = new Vector2(0f, -1f);
					// Not normalized, so horizontal missiles are 1.6 gaps apart and the line
					// reaches 32 units.
					secondDir = new Vector2(1.6f, 0f);
					firstStart = new Vector2(zoneCenterX, zoneTop);
					secondStart = new Vector2(zoneLeft, base.CurrentTarget.transform.position.y);
				}
				// Points outside the zone are skipped but still advance missileCount, keeping both
				// lines' timing in step.
				for (float distance = 0f; distance < 20f; distance += missileGap)
				{
					float delay = missileWarning + missileFireInterval * (float)missileCount;
					Vector2 firstPos = firstStart + firstDir * distance;
					if (firstPos.x >= zoneLeft && firstPos.x <= zoneRight && firstPos.y <= zoneTop && firstPos.y >= zoneBottom)
					{
						golem.LaunchMissile(firstPos + UnityEngine.Random.insideUnitCircle * missileError, delay, delay - missileWarning, missileWarning);
					}
					Vector2 secondPos = secondStart + secondDir * distance;
					if (secondPos.x >= zoneLeft && secondPos.x <= zoneRight && secondPos.y <= zoneTop && secondPos.y >= zoneBottom)
					{
						golem.LaunchMissile(secondPos + UnityEngine.Random.insideUnitCircle * missileError, delay, delay - missileWarning, missileWarning);
					}
					missileCount++;
				}
			}
			missileLaunch = false;
		}
		if (golem.HeadState == Unit_ArmadilloGolem.EHeadState.Idle && golem.HandState == Unit_ArmadilloGolem.EHandState.Idle && handPatternTimer.Update(Time.deltaTime))
		{
			// Restocking when one id is left means each shuffled set of five gives four attacks
			// and drops the last.
			if (randomPatternForRoundRobin.Count <= 1)
			{
				RestockPatterns();
			}
			// Ids: 1 laser (plus subshot in the hard phase), 2 spread bullet, 3 shockwave smash,
			// anything else stomp with 3 or 4 (exclusive max).
			switch (randomPatternForRoundRobin[0])
			{
			case 1:
				if (hardPatternActivated)
				{
					golem.HeadPattern_Subshot(base.CurrentTarget.transform);
				}
				golem.HandPattern_Laser(handAreaBottomLeft.x, handAreaTopRight.x, handAreaBottomLeft.y - 0.75f, handAreaTopRight.y - 1f);
				break;
			case 2:
				golem.HeadPattern_SpreadBullet();
				break;
			case 3:
				golem.HandPattern_ShockwaveSmash(base.CurrentTarget.transform);
				break;
			default:
				golem.HandPattern_Stomp(UnityEngine.Random.Range(3, 5), base.CurrentTarget.transform);
				break;
			}
			randomPatternForRoundRobin.RemoveAt(0);
		}
	}

	/// <summary>
	/// Uses golem, which Awake assigns, so this must run after Awake.
	/// </summary>
	public void SetArea(Vector2 bottomLeft, Vector2 topRight)
	{
		handAreaBottomLeft = bottomLeft;
		handAreaTopRight = topRight;
		// The laser area's bottom is raised 0.5 and its top lowered 3. The missile FX zone is 1
		// wider on each side and 3 shorter at top and bottom.
		golem.SetLaserPatternArea(handAreaBottomLeft.x, handAreaTopRight.x, handAreaBottomLeft.y + 0.5f, handAreaTopRight.y - 3f);
		golem.SetMissileFxZone(bottomLeft + new Vector2(-1f, 3f), topRight + new Vector2(1f, -3f));
	}

	private void RestockPatterns()
	{
		randomPatternForRoundRobin.Clear();
		randomPatternForRoundRobin.Add(0);
		randomPatternForRoundRobin.Add(0);
		randomPatternForRoundRobin.Add(1);
		randomPatternForRoundRobin.Add(2);
		randomPatternForRoundRobin.Add(3);
		randomPatternForRoundRobin.Shuffle();
	}

	public void SayErrorMessage()
	{
		// Only the server queues; once every message has been said, further calls do nothing.
		if (base.isServer && errorMessageIndex < errorMessages.Length)
		{
			readySayErrorMessage = true;
		}
	}

	public void SayErrorMessage_DramaticDying()
	{
		if (base.isServer)
		{
			CreateSpeechBubble(errorMessage_DramaticDying.key, false, 2.5f, false, null);
		}
	}

	[Server]
	public void CreateInstantSpeechBubble(string key, bool showName = true, float time = 2.5f, Loc.KeywordValue[] keywords = null)
	{
		// The Server attribute limits this to the server; it forwards the bubble to all clients.
		RpcCreateInstantSpeechBubble(key, showName, time, keywords);
	}

	[ClientRpc]
	private void RpcCreateInstantSpeechBubble(string key, bool showName, float time, Loc.KeywordValue[] keywords)
	{
		// An empty speaker name hides the name when showName is false.
		string speakerName = (showName ? Avatar.Name.ToString() : "");
		string message;
		if (keywords == null)
		{
			// Keyword substitution runs only when keywords are given.
			message = Loc._(key);
		}
		else
		{
			message = Loc.Convert(Loc._(key), keywords);
		}
		// A fresh instance, not pooled, under the World UI root at the boss's position; it then
		// follows the speaker transform.
		UI_SpeechBubble_NonPool speechBubble = UnityEngine.Object.Instantiate(speechBubblePrefab, base.transform.position, Quaternion.identity, UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.World).transform);
		speechBubble.Initialize(0f, speakerName, message, time, true, true);
		speechBubble.gameObject.SetActive(true);
		speechBubble.SetTopdownActor(TopdownActor);
		speechBubble.SetSpeaker(base.transform);
		// The log always carries the speaker's name, even when the bubble hides it.
		GameLogWriter.Instance.WriteLog(Avatar.Name.ToString() + " : \"" + message + "\"", Color.white);
	}
}

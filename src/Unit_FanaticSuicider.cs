/*
 * Drives a suicide unit's countdown. On the server, StartExplosionState raises move speed and sets
 * OnExplosionReady, then tells clients to attach a red aura and start blinking a red sprite. While
 * the countdown is armed, the server's Update advances explosionTimer and explosionWarningTimer.
 * When the warning timer elapses, clients draw four line warnings that last for the remaining
 * time. When the explosion timer elapses, the unit dies with a corpse remover and a tentacle unit
 * of the same faction is spawned in its place. Die removes any line warnings still shown.
 */
using System.Collections.Generic;
using UnityEngine;
using Mirror;

public class Unit_FanaticSuicider : Unit_Soldier
{
    [Header("Fanatic Suicider")]
    public GameObject redStateFxPrefab;
    public float redStateFxOffset = 1.0f;
    public Timer explosionTimer = new Timer(4.0f);
    public Timer explosionWarningTimer = new Timer(3.2f, false, false);
    public Timer redSpriteTimer = new Timer(1.0f);
    public Timer redSpriteOffTimer = new Timer(0.1f);
    /// <summary>
    /// Each flash multiplies the off-interval by this factor. With the defaults, the gaps go 1.0,
    /// 0.75, 0.5625 seconds, so blinking speeds up.
    /// </summary>
    public float redSpriteTimerMultiplier = 0.75f;
    public float explotionStateMoveSpeedMultiplier = 1.25f;

    private SpriteFx redStateFx;
    private bool showRedSprite = false;
    private List<UI_AOEWarning_RangeAttackLine> rangeWarnings = new List<UI_AOEWarning_RangeAttackLine>();
    private bool explosionWarning = false;

    public GameObject tentaclePrefab;
    public GameObject redSprite;

    public bool OnExplosionReady
    {
        get;
        private set;
    }

    public void StartExplosionState()
    {
        // Stops the speed bonus from being added twice.
        if (OnExplosionReady)
            return;

        NetworkmoveSpeedMultiplier = moveSpeedMultiplier + explotionStateMoveSpeedMultiplier;
        OnExplosionReady = true;

        RpcCreateExplosionStateStartFx();
    }

    private void Explotion()
    {
        this.gameObject.AddComponent<UnitAddon_CorpseRemover>();
        this.ForceDie();

        GameObject tentacle = Instantiate(tentaclePrefab, transform.position, Quaternion.identity, transform.parent);
        NetworkServer.Spawn(tentacle);
        // Gives the spawned tentacle the dying unit's faction.
        tentacle.GetComponent<UnitAI_NewBasic>().Avatar.ChangeFaction(this.faction);

        RpcRedStateEnd();
    }

    public override void Die(int hitLevel, DamageInstance diedFrom)
    {
        base.Die(hitLevel, diedFrom);

        foreach(var obj in rangeWarnings)
        {
            obj.Despawn();
        }
        rangeWarnings.Clear();

        OnExplosionReady = false;
    }

    protected override void Update()
    {
        base.Update();

        if(rangeWarnings.Count > 0)
        {
            // The warnings are repositioned to the unit every frame so they move with it.
            foreach(var obj in rangeWarnings)
            {
                obj.transform.position = transform.position;
            }
        }

        // The blinking runs wherever showRedSprite is set: the sprite stays off for
        // redSpriteTimer, then on for redSpriteOffTimer.
        if(showRedSprite)
        {
            if(!redSprite.activeSelf)
            {
                if(redSpriteTimer.Update(Time.deltaTime))
                {
                    redSpriteTimer.time *= redSpriteTimerMultiplier;

                    redSprite.SetActive(true);
                    RpcResetFx();
                }
            }
            else
            {
                if (redSpriteOffTimer.Update(Time.deltaTime))
                {
                    redSprite.SetActive(false);
                }
            }
        }
        else
        {
            if (redSprite.activeSelf)
            {
                redSprite.SetActive(false);
            }
        }

        if(!isServer)
        {
            return;
        }

        // Both timers advance only on the server, and only once the explosion state is armed.
        if (OnExplosionReady)
        {
            if (explosionTimer.Update(Time.deltaTime))
            {
                Explotion();
            }

            if (!explosionWarning && explosionWarningTimer.Update(Time.deltaTime))
            {
                explosionWarning = true;
                RpcCreateExplotionWarning();
            }
        }
    }

    [ClientRpc]
    public void RpcResetFx()
    {
        if(redStateFx && redStateFx.IsSpawned)
        {
            redStateFx.SetEntryState();
        }
    }

    [ClientRpc]
    public void RpcCreateExplotionWarning()
    {
        if(!CombatManager.Instance || CombatManager.Instance.CheckAttackWarningVisible(this))
        {
            for (int i = 0; i < 2; ++i)
            {
                for (int j = 0; j < 2; ++j)
                {
                    int sign = (j == 0) ? 1 : -1;

                    Vector3 pos = transform.position + BratavexUtility.GetVector3FromAngle((45.0f + i * 90.0f) * sign) * 5.0f;
                    rangeWarnings.Add(AOEWarningFactory.CreateAoe_RangeAttackLine(transform.position, pos, AOEWarningFactory.HostileWarningColor, explosionTimer.time - explosionWarningTimer.time));
                }
            }
        }
    }

    [ClientRpc]
    public void RpcCreateExplosionStateStartFx()
    {
        redStateFx = SpriteFx.Pool.Spawn(redStateFxPrefab, this.transform.position + new Vector3(0, 0.001f));
        redStateFx.SetParent(this.transform);
        redStateFx.SetBodyYPos(redStateFxOffset);

        showRedSprite = true;
    }

    [ClientRpc]
    public void RpcRedStateEnd()
    {
        showRedSprite = false;
        if (redStateFx && redStateFx.IsSpawned)
        {
            redStateFx.SetParent(null);
        }
    }
}

/*
 * A pickup orb that switches to its used state once any player comes near, then grants experience
 * pieces to each avatar that activates it. The server's Update checks the distance to every player
 * in PlayerSpawner.MultiplayerList and sets the synced used flag. The animator transition set up
 * in Start reads that flag on every peer. CreateExp plays local feedback on the peer that calls it
 * and routes the local observer's avatar to the server, where LocalCreateExp spawns owned Exp
 * objects aimed at that avatar.
 */
using System;
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using FMODUnity;

public class EXPOrb : NetworkBehaviour
{
    [SyncVar]
    public bool used = false;

    public float playerCheckDistance = 4;

    /// <summary>
    /// Server-side record of the avatars this orb has already rewarded, so each avatar collects at
    /// most once.
    /// </summary>
    private readonly List<UnitAvatar> userList = new List<UnitAvatar>();

    public Animator2D_Basic expOrbAnimator;

    public StudioEventEmitter expOrbActivateSound;

    public GameObject lightObj;

    private void OnDrawGizmos()
	{
        Gizmos.color = Color.magenta;
        Gizmos.DrawWireSphere(transform.position, playerCheckDistance);
	}

    private void Start()
    {
        expOrbAnimator.SetTransition(new List<FSMTransitionMetadata>()
        {
            new FSMTransitionMetadata("IDLE", "USED", new FSMTransitionCriteria(
                () => 
                {
                    return used;
                }))
        });
    }

    private void Update()
    {
        if (!isServer)
            return;

        if(!used)
		{
            foreach (var player in PlayerSpawner.MultiplayerList)
            {
                // Casting to Vector2 drops z, so the check is a flat distance in the x/y plane.
                var p2e = (Vector2)(player.transform.position - transform.position);

                if(p2e.magnitude < playerCheckDistance)
				{
                    // Only the server writes used; the SyncVar carries it to clients, where it
                    // fires the IDLE to USED transition.
                    used = true;
                    break;
				}
			}
		}
    }

    public void CreateExp()
    {
        if (expOrbActivateSound)
        {
            expOrbActivateSound.Play();
        }

        lightObj.SetActive(false);

        if(isServer)
		{
            // A host builds the reward directly; a client sends a command carrying its own
            // observer, which requiresAuthority = false accepts from any client.
            LocalCreateExp(GameCamera.Instance.Observer);
        }
        else
		{
            CmdCreateExp(GameCamera.Instance.Observer);
        }

    }

    [Command(requiresAuthority = false)]
    private void CmdCreateExp(UnitAvatar avatar)
	{
        LocalCreateExp(avatar);
    }

    [Server]
    private void LocalCreateExp(UnitAvatar avatar)
	{
        if(userList.Contains(avatar))
		{
            return;
		}

        userList.Add(avatar);

        int totalExp = 0;
        var lv = avatar.GetComponent<LevelController>();

        bool isMax = lv.currentLevel >= LevelController.ExpTableByLevel.Length;
        if (isMax == false)
        {
            // The reward is the experience span of the current level: thresholds of 300 and 550
            // give 250, which is spawned as pieces of 100 and 100 plus a mini piece of 50.
            totalExp = LevelController.ExpTableByLevel[lv.currentLevel] - LevelController.ExpTableByLevel[lv.currentLevel - 1];
        }
        else
        {
            totalExp = 1000;
        }

        GameObject expPrefab = Resources.Load<GameObject>("Exp");
        GameObject expMiniPrefab = Resources.Load<GameObject>("ExpMini");

        for (int i = 0; i < totalExp; i += 100)
        {
            int rest = totalExp - i;
            int amount = rest >= 100 ? 100 : rest;
            var obj = Instantiate(amount < 100 ? expMiniPrefab : expPrefab, transform.position + new Vector3(0, 0.125f) + (Vector3)UnityEngine.Random.insideUnitCircle * 0.1f, Quaternion.identity);
            var exp = obj.GetComponent<Exp>();
            // With ignoreAdjustment set, Exp adds the full amount instead of dividing it by the
            // connection count.
            exp.ignoreAdjustment = true;
            exp.target = avatar;
            exp.amount = amount;

            // Passing the avatar's object makes its client the owner, and the owner is the only
            // client that shows the piece.
            NetworkServer.Spawn(obj, avatar.gameObject);

            exp.AddPhysicalForce(UnityEngine.Random.insideUnitCircle * 5.4f, UnityEngine.Random.Range(6f, 11f));
        }
    }
}

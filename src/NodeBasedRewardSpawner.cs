/*
 * Spawns the reward prefab that matches the floor's main event type at this spawner's position.
 * The caller passes the floor generator and a shared System.Random; each reward's IRandomID
 * components take their next values from it, so appearance rolls follow that sequence. Prefabs
 * without a NetworkIdentity are created locally as children on every peer that calls this.
 * Networked ones are created only on the server, spawned through Mirror and recorded on the floor
 * generator.
 */
using Mirror;
using System;
using UnityEngine;

public class NodeBasedRewardSpawner : NetworkBehaviour
{
  public enum ERewardSpawnTiming
  {
    Last,
    First
  }

  public ERewardSpawnTiming rewardSpawnTiming;

  [Header("Reward")]
  public GameObject anvil;
  public GameObject charm;
  public GameObject exp;
  public GameObject hp;
  public GameObject maxHp;
  public GameObject miracle;
  public GameObject money;
  public GameObject stoneTablet;
  public GameObject dice;
  public GameObject enchantSpawner;
  public GameObject sapphireChest;
  public GameObject inventoryStorage;

  public void SpawnReward(FloorGenerator floorGenerator, System.Random rand)
  {
    // Set true in every case where this spawner must place nothing.
    bool isQuestEventFloor = false;

    try
    {
      // Quest-board floors suppress only the Last spawner; a First spawner still places its
      // reward.
      if(rewardSpawnTiming == ERewardSpawnTiming.Last)
      {
        if(!string.IsNullOrEmpty(floorGenerator.questBoardEventId))
        {
          isQuestEventFloor = true;
        }
      }
      
      // On anvil floors exactly one spawner places the anvil. If isAnvilFirstReward is true, the
      // First spawner spawns and the Last one skips; if it is false, the roles are reversed.
      if(floorGenerator.floorMainEventType == EFloorMainEventType.Anvil)
      {
        if(rewardSpawnTiming == ERewardSpawnTiming.First)
        {
          if(!floorGenerator.isAnvilFirstReward)
          {
            isQuestEventFloor = true;
          }
        }
        else if(rewardSpawnTiming == ERewardSpawnTiming.Last)
        {
          if(floorGenerator.isAnvilFirstReward)
          {
            isQuestEventFloor = true;
          }
        }
      }
    }
    catch(Exception err)
    {
      // An exception while reading floor data is logged, the flag keeps whatever was set before
      // it, and spawning continues.
      Debug.LogError(err);
    }
    
    if(isQuestEventFloor)
    {
      Debug.Log("퀘스트 이벤트 층은 보상 방을 생성하지 않음");
      return;
    }

    // Event types not listed below leave this null, so nothing is spawned.
    GameObject rewardPrefab = null;
    switch(floorGenerator.floorMainEventType)
    {
      case EFloorMainEventType.Anvil: rewardPrefab = anvil; break;
      case EFloorMainEventType.Charm: rewardPrefab = charm; break;
      case EFloorMainEventType.EXP: rewardPrefab = exp; break;
      case EFloorMainEventType.HP: rewardPrefab = hp; break;
      case EFloorMainEventType.MaxHP: rewardPrefab = maxHp; break;
      case EFloorMainEventType.Miracle: rewardPrefab = miracle; break;
      case EFloorMainEventType.Money: rewardPrefab = money; break;
      case EFloorMainEventType.StoneTablet: rewardPrefab = stoneTablet; break;
      case EFloorMainEventType.Dice: rewardPrefab = dice; break;
      case EFloorMainEventType.Enchant: rewardPrefab = enchantSpawner; break;
      case EFloorMainEventType.Sapphire: rewardPrefab = sapphireChest; break;
      case EFloorMainEventType.InventoryStorage: rewardPrefab = inventoryStorage; break;
    }

    if(rewardPrefab)
    {
      if(!rewardPrefab.GetComponent<NetworkIdentity>())
      {
        // Parented to the spawner so it follows the spawner's transform.
        GameObject reward = Instantiate(rewardPrefab, transform.position, Quaternion.identity, transform);
        foreach(var component in reward.GetComponents<IRandomID>())
        {
          // rand.Next is drawn once per IRandomID component, so the number and order of components
          // shift every later value.
          component.SetRandomID(rand.Next());
        }
      }
      else if(isServer)
      {
        // Clients skip this branch and receive networked rewards through NetworkServer.Spawn.
        GameObject reward = Instantiate(rewardPrefab, transform.position, Quaternion.identity);

        foreach(var component in reward.GetComponents<IRandomID>())
        {
          component.SetRandomID(rand.Next());
        }

        NetworkServer.Spawn(reward);
        floorGenerator.floorRelatedNetworkObjects.Add(reward);
      }
    }
  }
}

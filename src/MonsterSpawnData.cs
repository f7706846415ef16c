using System;
using UnityEngine;

/// <summary>
/// One entry of a spawn wave: count units of spawnEntity after delayBeforeSpawn seconds, at
/// position (relative to the spawner) or, with isRandomPosition, anywhere in the box between
/// position and position2; the monster type they count as, and the chance in percent that each
/// drops money.
/// </summary>
[Serializable]
public class MonsterSpawnData
{
    public AvatarSpawnEntity spawnEntity;
    public int count = 1;
    public Vector2 position;
    public Vector2 position2;
    public bool isRandomPosition;
    public float delayBeforeSpawn;
    public EMonsterType monsterType;
    public int moneyDropPercent;

    public MonsterSpawnData(AvatarSpawnEntity spawnEntity, int count, Vector2 position, float delayBeforeSpawn, EMonsterType monsterType)
    {
        this.spawnEntity = spawnEntity;
        this.count = count;
        this.position = position;
        this.delayBeforeSpawn = delayBeforeSpawn;
        this.monsterType = monsterType;
    }

    public void SetRandomPosition(Vector2 position2)
    {
        isRandomPosition = true;
        this.position2 = position2;
    }
}

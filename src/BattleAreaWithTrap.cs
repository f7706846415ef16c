/*
 * Runs a server-driven trap cycle for a battle area that belongs to a spawner. Update waits on
 * trapTimer, then starts one of two coroutines that show rectangle warnings on every client
 * through an RPC and then spawn networked explosions over the same rectangles. isTrapActive and
 * trapCoroutine are shared by Update, both coroutines and OnCleared, so only one pattern runs at a
 * time. Once the spawner raises OnClear, the running pattern is stopped and all warnings are
 * removed on the server and the clients.
 */
using UnityEngine;
using Mirror;
using System.Collections.Generic;
using System.Collections;

public class BattleAreaWithTrap : NetworkBehaviour
{
    /// <summary>
    /// Its time sets the pause after each pattern and the wait in every empty-data branch.
    /// </summary>
    public Timer trapTimer = new Timer(7f);
    [Header("Pattern 1 : 4Type Wide Explosion")]
    public int damage = 10;
    /// <summary>
    /// Pattern 1 groups share the Trap_2_Group type with pattern 2. A copy is shuffled each run, so
    /// this list's order is never changed.
    /// </summary>
    public List<Trap_2_Group> trap_1_Groups = new List<Trap_2_Group>();

    [Header("Pattern 2 : Simultaneous Wide Explosion")]
    public List<Trap_2_Group> trap_2_Groups = new List<Trap_2_Group>();


    public RandomEnemyPhaseSpawner parent;
    /// <summary>
    /// Set when a pattern starts and reset only at the end of a coroutine, so Update starts nothing
    /// while a pattern is running.
    /// </summary>
    private bool isTrapActive = false;
    private Coroutine trapCoroutine = null;
    /// <summary>
    /// CreateExplosion reads WideAreaExplosion from this prefab without a null check, so the prefab
    /// must carry that component.
    /// </summary>
    public GameObject wideExplosionPrefab;
    #region Trap_2
    [System.Serializable]
    public class Trap_2_Group
    {
        public List<Trap_2_Data> trapDatas = new List<Trap_2_Data>();
    }

    [System.Serializable]
    public class Trap_2_Data
    {
        /// <summary>
        /// Both corners are offsets from the object's position, not world points.
        /// </summary>
        public Vector2 bottomLeft = Vector2.zero;
        public Vector2 topRight = Vector2.zero;
    }
    #endregion

    #region EditorPart
    private void OnDrawGizmos()
    {
        // Gizmos use the current transform, so in the editor the boxes follow the object.
        Vector2 center = new Vector2(transform.position.x, transform.position.y);
        // Trap1의 영역 표시
        Gizmos.color = Color.blue;
        if (trap_1_Groups != null && trap_1_Groups.Count > 0)
        {
            foreach (var group in trap_1_Groups)
            {
                if (group.trapDatas != null && group.trapDatas.Count > 0)
                {
                    foreach (var data in group.trapDatas)
                    {
                        // 로컬 좌표를 월드 좌표로 변환
                        Vector2 worldBottomLeft = center + data.bottomLeft;
                        // Example: position (10,5), bottomLeft (-2,-1), topRight (2,1) give center
                        // (10,5) and size (4,2).
                        Vector2 worldTopRight = center + data.topRight;

                        // 중심점 계산
                        Vector2 gizmoCenter = (worldBottomLeft + worldTopRight) / 2f;
                        // 영역 크기 계산
                        Vector2 size = worldTopRight - worldBottomLeft;

                        // 와이어 큐브로 영역 표시
                        Gizmos.DrawWireCube(
                            new Vector3(gizmoCenter.x, gizmoCenter.y, 0),
                            new Vector3(size.x, size.y, 0)
                        );
                    }
                }
            }
        }

        // Trap2의 영역 표시
        Gizmos.color = Color.yellow;
        if (trap_2_Groups != null && trap_2_Groups.Count > 0)
        {
            foreach (var group in trap_2_Groups)
            {
                if (group.trapDatas != null && group.trapDatas.Count > 0)
                {
                    foreach (var data in group.trapDatas)
                    {
                        // 로컬 좌표를 월드 좌표로 변환
                        Vector2 worldBottomLeft = center + data.bottomLeft;
                        Vector2 worldTopRight = center + data.topRight;

                        // 중심점 계산
                        Vector2 gizmoCenter = (worldBottomLeft + worldTopRight) / 2f;

                        // 영역 크기 계산
                        Vector2 size = worldTopRight - worldBottomLeft;

                        // 와이어 큐브로 영역 표시
                        Gizmos.DrawWireCube(
                            new Vector3(gizmoCenter.x, gizmoCenter.y, 0),
                            new Vector3(size.x, size.y, 0)
                        );
                    }
                }
            }
        }
    }
    #endregion
    // 추적할 게임 오브젝트 리스트
    private List<UI_AOEWarning_Rectangle> warningList = new List<UI_AOEWarning_Rectangle>();

    public override void OnStartServer()
    {
        base.OnStartServer();
        // Subscribed only on the server, because only the server runs the traps and owns the
        // cleanup.
        parent.OnClear += OnCleared;
    }

    private void OnCleared()
    {
        // Stopping the coroutine first keeps it from making new warnings or explosions after the
        // clear.
        if (trapCoroutine != null)
        {
            StopCoroutine(trapCoroutine);
            trapCoroutine = null;
        }
        foreach (var warning in warningList)
        {
            if(warning != null && warning.IsSpawned)
            {
                warning.Despawn();
            }
        }
        warningList.Clear();
        // Warnings are added only where the RPC runs, so each client clears its own list here.
        RpcClearWarnings();
    }

    [ClientRpc]
    private void RpcClearWarnings()
    {
        foreach (var warning in warningList)
        {
            if (warning != null && warning.IsSpawned)
            {
                warning.Despawn();
            }
        }
        warningList.Clear();
    }

    void Update()
    {
        // Only the server picks traps, and only while the spawner is spawned and not cleared and
        // no pattern is running.
        if (!isServer || !parent.isSpawned || parent.isCleared || isTrapActive)
            return;

        if (trapTimer.Update(Time.deltaTime))
        {
            // Random.Range with ints excludes the upper bound, so the value is 0 to 3. Value 1
            // picks pattern 2 and 0, 2 and 3 pick pattern 1, which gives pattern 1 three chances
            // in four.
            int randomValue = Random.Range(0, 4);
            isTrapActive = true;
            if (randomValue == 0)
            {
                trapCoroutine = StartCoroutine(Trap_1_Group_Coroutine());
            }
            else if (randomValue == 1)
            {
                trapCoroutine = StartCoroutine(Trap_2_Coroutine());
            }
            else
            {
                trapCoroutine = StartCoroutine(Trap_1_Group_Coroutine());
            }
        }
    }
    //여러 종류의 Trap_1_Group을 랜덤하게 전부 출력하는 코루틴
    private IEnumerator Trap_1_Group_Coroutine()
    {
        // With no groups the cycle still keeps its length, so the timer rhythm stays the same.
        if (trap_1_Groups == null || trap_1_Groups.Count == 0)
        {
            // 이펙트 없이 시간만 기다리고 종료
            yield return new WaitForSeconds(trapTimer.time);

            isTrapActive = false;
            trapCoroutine = null;
            yield break;
        }
        //trap_1_Groups 셔플
        List<Trap_2_Group> shuffledGroups = new List<Trap_2_Group>(trap_1_Groups);
        // Fisher-Yates shuffle. With 3 groups, i=2 swaps with index 0 to 2, then i=1 swaps with
        // index 0 or 1, so every order is equally likely.
        for (int i = shuffledGroups.Count - 1; i > 0; i--)
        {
            int randomIndex = UnityEngine.Random.Range(0, i + 1);
            Trap_2_Group temp = shuffledGroups[i];
            shuffledGroups[i] = shuffledGroups[randomIndex];
            shuffledGroups[randomIndex] = temp;
        }
        // The position is read once, so all rectangles in this run stay where the object was when
        // the pattern began.
        Vector2 transformPos = new Vector2(transform.position.x, transform.position.y);
        foreach (var group in shuffledGroups)
        {
            foreach(var data in group.trapDatas)
            {
                // 월드 좌표로 변환
                Vector2 worldBottomLeft = transformPos + data.bottomLeft;
                Vector2 worldTopRight = transformPos + data.topRight;

                // 중심점 계산
                Vector2 warningPosition = (worldBottomLeft + worldTopRight) / 2f;

                // 크기 계산
                Vector2 warningSize = worldTopRight - worldBottomLeft;

                // 경고 표시 생성
                CreateMeleeAttackWarning(warningPosition, warningSize, 0.8f);
            }

            // This wait matches the 0.8 s lifetime given to the warnings, so explosions appear
            // just as the warnings end.
            yield return new WaitForSeconds(0.8f);  //경고 표시 시간만큼 대기
            // 폭발 이펙트 생성
            foreach (var data in group.trapDatas)
            {
                // 로컬 좌표를 월드 좌표로 변환
                Vector2 worldBottomLeft = transformPos + data.bottomLeft;
                Vector2 worldTopRight = transformPos + data.topRight;

                // 중심점 계산
                Vector2 explosionCenter = (worldBottomLeft + worldTopRight) / 2f;

                // 폭발 영역 크기 계산
                Vector2 explosionSize = worldTopRight - worldBottomLeft;
                CreateExplosion(explosionCenter, explosionSize);
            }
            // Each group takes 1.3 s. With 3 groups the waves last 3.9 s before the trapTimer.time
            // pause.
            yield return new WaitForSeconds(0.5f);  //폭발 표시 후 중간 텀 0.5초 추가 대기
        }
        yield return new WaitForSeconds(trapTimer.time);    //trapTimer.time만큼 대기

        isTrapActive = false;
        trapCoroutine = null;
    }

    //모든 Trap_2_Group을 동시에 표시하는 코루틴
    private IEnumerator Trap_2_Coroutine()
    {
        // trap_2_Group이 비어있는 경우 확인
        if (trap_2_Groups == null || trap_2_Groups.Count == 0)
        {
            // 이펙트 없이 시간만 기다리고 종료
            yield return new WaitForSeconds(trapTimer.time);
            isTrapActive = false;
            trapCoroutine = null;
            yield break;
        }

        // 그룹 중 하나를 무작위로 선택
        int randomGroupIndex = UnityEngine.Random.Range(0, trap_2_Groups.Count);
        // Unlike pattern 1, only one randomly chosen group fires, and all of its rectangles fire
        // together.
        Trap_2_Group selectedGroup = trap_2_Groups[randomGroupIndex];

        // trapDatas가 비어있는 경우 확인
        if (selectedGroup.trapDatas == null || selectedGroup.trapDatas.Count == 0)
        {
            // 이펙트 없이 시간만 기다리고 종료
            yield return new WaitForSeconds(trapTimer.time);
            isTrapActive = false;
            trapCoroutine = null;
            yield break;
        }

        // 선택한 그룹의 모든 trapData에 대한 경고 표시
        Vector2 transformPos = new Vector2(transform.position.x, transform.position.y);
        foreach (var data in selectedGroup.trapDatas)
        {
            // 월드 좌표로 변환
            Vector2 worldBottomLeft = transformPos + data.bottomLeft;
            Vector2 worldTopRight = transformPos + data.topRight;

            // 중심점 계산
            Vector2 warningPosition = (worldBottomLeft + worldTopRight) / 2f;

            // 크기 계산
            Vector2 warningSize = worldTopRight - worldBottomLeft;
            CreateMeleeAttackWarning(warningPosition, warningSize, 0.8f);
        }
        // There is no 0.5 s gap in this pattern: one warning phase, one wave of explosions, then
        // the pause.
        yield return new WaitForSeconds(0.8f);  //경고 표시 시간만큼 대기
        // 동시에 폭발 이펙트 생성
        foreach (var data in selectedGroup.trapDatas)
        {
            // 로컬 좌표를 월드 좌표로 변환
            Vector2 worldBottomLeft = transformPos + data.bottomLeft;
            Vector2 worldTopRight = transformPos + data.topRight;

            // 중심점 계산
            Vector2 explosionCenter = (worldBottomLeft + worldTopRight) / 2f;

            // 폭발 영역 크기 계산
            Vector2 explosionSize = worldTopRight - worldBottomLeft;

            // 폭발 생성
            CreateExplosion(explosionCenter, explosionSize);
        }

        // 다음 트랩까지 대기
        yield return new WaitForSeconds(trapTimer.time);

        isTrapActive = false;
        trapCoroutine = null;
    }

    // 넓은 범위 폭발 생성
    private void CreateExplosion(Vector2 position, Vector2 size)
    {
        // Explosions exist only as server-spawned network objects, so clients never create them
        // locally.
        if (isServer)
        {
            // 폭발 프리팹 생성
            GameObject explosionObj = Instantiate(wideExplosionPrefab, position, Quaternion.identity);
            WideAreaExplosion wideAreaExplosion = explosionObj.GetComponent<WideAreaExplosion>();
            // There is no owner, so the flag below lets the explosion deal damage anyway.
            wideAreaExplosion.Networkowner = null;
            wideAreaExplosion.canAttackEvenIfOwnerIsNull = true;
            wideAreaExplosion.attackFaction = uint.MaxValue;
            wideAreaExplosion.damage = damage;
            wideAreaExplosion.Networksize = size;
            wideAreaExplosion.nonPlayerAdditionalDamage = 300;
            // All fields are set before NetworkServer.Spawn, so the object enters the network
            // already set up.
            NetworkServer.Spawn(explosionObj);
        }
    }
    private void CreateMeleeAttackWarning(Vector2 position, Vector2 size, float time)
    {
        if (isServer)
        {
            // The server only forwards to the RPC. The warning visuals are built on the clients.
            RpcCreateMeleeAttackWarning(position, size, time);
        }
    }
    [ClientRpc]
    private void RpcCreateMeleeAttackWarning(Vector2 position, Vector2 size, float time)
    {
        try
        {
            // The same time is given as the coroutine's warning wait. The result is stored so
            // OnCleared and RpcClearWarnings can remove it early.
            var warning = AOEWarningFactory.CreateAoe_Rectangle(position, position, AOEWarningFactory.HostileWarningColor, size, time);
            warningList.Add(warning);
        }
        catch (System.Exception e)
        {
            // A failing warning is logged without throwing, so the rest of the RPC handling goes
            // on.
            Debug.LogError(e);
        }
    }
}

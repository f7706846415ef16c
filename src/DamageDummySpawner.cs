using Mirror;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
using UnityEngine.SceneManagement;
#endif

public class DamageDummySpawner : NetworkBehaviour, IRandomID, IPower
{
    [Header("Prefab")]
    public GameObject dummyPrefab;

    GameObject spawned;

    [SyncVar(hook = nameof(HookTurnOn))]
    public bool turnOn = true;
    public bool NetworkturnOn { get => turnOn; set { bool old = turnOn; turnOn = value; if (old != value) HookTurnOn(old, value); } }

    public int RandomID { get; private set; }

    private void HookTurnOn(bool oldValue, bool newValue)
    {
        if (isServer == false)
        {
            return;
        }

        if (newValue == false)
        {
            if (spawned)
                Despawn();
        }
        else
        {
            if (!spawned && isServer && turnOn)
                Spawn();
        }
    }
    public void SetPowerByLever(bool value)
    {
        if (isServer == false)
            return;

        NetworkturnOn = value;
    }


#if UNITY_EDITOR
    private void OnEnable()
    {
        if (!Application.isPlaying)
            return;

        if (Selection.activeObject != gameObject)
        {
            if (!spawned && isServer && turnOn)
                Spawn();
        }
    }
    private void OnDisable()
    {
        if (!Application.isPlaying)
            return;
        if (Selection.activeObject != gameObject)
        {
            Despawn();
        }
    }
#endif

    public override void OnStartServer()
    {
        base.OnStartServer();

        if (gameObject.activeSelf && turnOn)
        {
            Spawn();
        }
    }


    void Spawn()
    {
        if (spawned == null)
        {
            var ds = Instantiate(dummyPrefab, transform.position, Quaternion.identity);
            ds.SetActive(true);
            foreach (var item in ds.GetComponents<IRandomID>())
            {
                item.SetRandomID(RandomID);
            }

            NetworkServer.Spawn(ds);

            spawned = ds;
        }
    }

    void Despawn()
    {
        if (spawned)
        {
            NetworkServer.Destroy(spawned);
            spawned = null;
        }

    }

    public override void OnStopServer()
    {
        base.OnStopServer();

        Despawn();
    }

    public void SetRandomID(int id) { RandomID = id; }
}

/*
 * Polls on the server, once per second, whether the camera's observer has the HARDMODEUNLOCK stat
 * and main quest progress of at least 5. It writes the result to the synced isPropActive, and the
 * change hook switches every prop on or off on the server and on clients.
 */
using Mirror;
using UnityEngine;

public class HardModePropActivator : NetworkBehaviour
{
    [SyncVar(hook = nameof(OnPropActiveChanged))]
    public bool isPropActive = false;
    /// <summary>
    /// The setter calls the hook directly when the value changes, so the server's own props follow
    /// the value too.
    /// </summary>
    public bool NetworkisPropActive { get => isPropActive; set { bool old = isPropActive; isPropActive = value; if (old != value) OnPropActiveChanged(old, value); } }
    public GameObject[] props;

    public Timer updateTimer = new Timer(1f);

    public override void OnStartClient()
    {
        base.OnStartClient();
        // Applies the value already synced at spawn, since the hook runs only on later changes.
        OnPropActiveChanged(false, isPropActive);
    }

    // Update is called once per frame
    void Update()
    {
        if(isServer && updateTimer.Update(Time.deltaTime))
        {
            // Without a camera observer the flag keeps its last value.
            if(GameCamera.Instance && GameCamera.Instance.Observer)
            {
                bool value1 = (GameCamera.Instance.Observer.GetCustomStatUnsafe("HARDMODEUNLOCK") > 0);
                bool value2 = (GameCamera.Instance.Observer.localDataStorage.mainQuestProgress >= 5);
                
                if(value1 && value2)
                {
                    NetworkisPropActive = true;
                }
                else
                {
                    NetworkisPropActive = false;
                }
            }
        }
    }

    void OnPropActiveChanged(bool oldValue, bool newValue)
    {
        // Every prop is set to the same active state.
        foreach(var c in props)
        {
            c.SetActive(newValue);
        }
    }
}

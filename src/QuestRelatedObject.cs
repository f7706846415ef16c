/*
 * Shows targetObject on every client while a quest chain is acceptable and its last quest is not
 * yet cleared in the save data, and hides it otherwise. The server decides in OnStartServer and
 * then every 0.2 seconds in Update, writing through NetworkcurrentValue. The synced currentValue
 * reaches clients, where HookValue toggles targetObject.
 */
using Mirror;
using UnityEngine;

public class QuestRelatedObject : NetworkBehaviour
{
    public DestinyQuestEntity relatedQuest;
    public GameObject targetObject;

    [SyncVar(hook = nameof(HookValue))]
    public bool currentValue;
    /// <summary>
    /// Runs HookValue directly whenever the value changes, so the copy of targetObject on the
    /// machine that sets it is toggled too.
    /// </summary>
    public bool NetworkcurrentValue { get => currentValue; set { bool old = currentValue; currentValue = value; if (old != value) HookValue(old, value); } }

    public override void OnStartServer()
    {
        base.OnStartServer();

        if (relatedQuest.IsAcceptable)
        {
            DestinyQuestEntity lastQuest = relatedQuest;
            // Follows nextQuest to the end of the chain. For quests A, B and C, only C's Cleared
            // flag is read, so the object stays visible until the whole chain is done.
            while (lastQuest.nextQuest)
            {
                lastQuest = lastQuest.nextQuest;
            }

            if (SaveManager.Current.GetBool("DestinyQuest_" + lastQuest.id + "_Cleared"))
            {
                NetworkcurrentValue = false;
            }
            else
            {
                NetworkcurrentValue = true;
            }
        }
        else
        {
            NetworkcurrentValue = false;
        }
    }
    
    public override void OnStartClient()
    {
        base.OnStartClient();
        
        // Applies the synced value once at start so that targetObject matches it before any later
        // change arrives.
        HookValue(false, currentValue);
    }

    public Timer checkDelayTimer = new Timer(0.2f);
    
    [ServerCallback]
    private void Update()
    {
        if (checkDelayTimer.Update(Time.deltaTime))
        {
            if (relatedQuest.IsAcceptable)
            {
                DestinyQuestEntity lastQuest = relatedQuest;
                while (lastQuest.nextQuest)
                {
                    lastQuest = lastQuest.nextQuest;
                }

                if (SaveManager.Current.GetBool("DestinyQuest_" + lastQuest.id + "_Cleared"))
                {
                    NetworkcurrentValue = false;
                }
                else
                {
                    NetworkcurrentValue = true;
                }
            }
            else
            {
                NetworkcurrentValue = false;
            }
        }
    }

    void HookValue(bool oldValue, bool newValue)
    {
        if (targetObject)
        {
            targetObject.SetActive(newValue);
        }
    }
}

/*
 * Sends the soldier to a fixed quest point while the basement-door switch is set, and returns it
 * to normal peaceful behaviour when the switch is cleared. On the server the target, one unit left
 * of and below the point, is refreshed every 0.1 s, but only while the camera has an observer. The
 * pathing branch always uses whatever position was last stored.
 */
using UnityEngine;

public class UnitAI_Salon : UnitAI_Soldier
{
    #region QuestAI
    private bool useQuestPosition = false;
    private Timer questCheckTimer = new Timer(0.1f);
    private Vector3 questPosition = new Vector3(0, 0, 0);
    private GameObject questPoint;
    #endregion

    protected override void Start()
    {
        base.Start();
        // Looked up by name once; if the object is missing, quest mode is never entered.
        questPoint = GameObject.Find("ConorSalonQuestPoint_2");
    }

    protected override void OnAIUpdate_PeacefulState()
    {
        if (useQuestPosition == false) base.OnAIUpdate_PeacefulState();
        else
        {
            // The path is recomputed every frame toward the stored position; a node within 0.25
            // counts as reached.
            CalculatePath(questPosition);
            if (IsPathAvailable)
            {
                Vector2 dir = CurrentPathNode - transform.position;
                if (dir.magnitude  < 0.25f)
                {
                    MoveNextPathNode();
                }
                else Avatar.Move(dir);
            }
            else Avatar.Stop();
        }

        if (isServer)
        {
            if (SwitchManager.GetSwitch("SalonBasementDoorOpen", false) && questPoint)
            {
                if (useQuestPosition == false)
                {
                    if (GameCamera.Instance.Observer == null) return;
                    useQuestPosition = true;
                    // Setting the ratio to 1 lets the next timer update fire, so the position is
                    // set at once rather than after 0.1 s.
                    questCheckTimer.Ratio = 1f;
                }

                // Update quest position only when there is at least one observer.
                // Preventing from pathing to magical place.
                if (GameCamera.Instance.Observer == null) return;
                if (questCheckTimer.Update(Time.deltaTime))
                {
                    questPosition = questPoint.transform.position + new Vector3(-1, -1);
                }
            }
            else
            {
                useQuestPosition = false;
            }
        }
    }
}

/*
 * Switches a workshop from its closed colliders and objects to its opened ones once the related
 * destiny quest becomes acceptable. While closed, Update checks the quest database each time
 * questCheckTimer fires. After the switch isOpened stays true, so the check stops and nothing here
 * switches it back.
 */
using UnityEngine;

public class RabbitTownWorkshop : MonoBehaviour
{
    public DestinyQuestEntity relatedQuest;
    
    public Collider2D openedCollider;
    public GameObject openedGameObject;
    
    public Collider2D closedCollider;
    public GameObject closedGameObject;

    private bool isOpened = false;

    public Timer questCheckTimer = new Timer(1);
    
    private void Update()
    {
        if (!isOpened)
        {
            if (questCheckTimer.Update(Time.deltaTime))
            {
                // The quest is looked up by id in the database rather than read from relatedQuest,
                // and a missing entry keeps the workshop closed.
                DestinyQuestEntity quest = QuestDatabase.FindDestinyQuestByID(relatedQuest.id);
                if (quest != null && quest.IsAcceptable)
                {
                    isOpened = true;

                    openedCollider.enabled = true;
                    closedCollider.enabled = false;
                    
                    openedGameObject.SetActive(true);
                    closedGameObject.SetActive(false);
                }
            }
        }
    }
}

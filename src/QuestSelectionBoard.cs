/*
 * Opens the world map for a player actor from this board's position; actors without a PlayerAvatar
 * are ignored.
 */
using UnityEngine;

public class QuestSelectionBoard : MonoBehaviour
{
    public void OpenQuestSelectionBoard(GameObject actor)
    {
        PlayerAvatar player = actor.GetComponent<PlayerAvatar>();
        if (!player) return;
        
        player.RequestWorldMap(transform.position, -1, true);
    }
}

/*
 * Runs one named command, read from a text field, when the conversation reaches this node. The
 * text is split on single spaces: the first word picks the branch and any later words are its
 * arguments. Branches save the game, unlock achievements, update player quest, potion or chapter
 * data, show UI, show an early access popup once per phase, restart with a chosen race, or move
 * the stage. Any exception inside is caught and logged, so a bad command does not escape
 * DoSomething. MoveNext follows the "to" connection.
 */
using System.Collections;
using Mirror;
using UnityEngine;
using XNode;

[Node.NodeTint("#2213CC")]
[Node.NodeWidth(250)]
[Node.CreateNodeMenu("Function/커스텀 스크립트", 700)]
public class FunctionNode_CustomScript : ConversationNode
{
    [Node.Input(ShowBackingValue.Unconnected, ConnectionType.Multiple, Node.TypeConstraint.Strict)]
    public ConversationEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)]
    public ConversationEmpty to;

    /// <summary>
    /// Holds the whole command line; for example "ChangeChapter 2" splits into ["ChangeChapter",
    /// "2"].
    /// </summary>
    [TextArea]
    public string function = "";
    
    public override IEnumerator DoSomething()
    {
        yield return base.DoSomething();

        try
        {
            // Splitting on one space keeps empty entries, so doubled spaces give empty arguments
            // and change the word count that the Length == 2 checks rely on.
            var commands = function.Split(' ');
            
            if (commands[0] == "SetActiveProp")
            {
            }
            else if (commands[0] == "Save")
            {
                SaveManager.Save();
            }
            else if (commands[0] == "Chapter1Complete")
            {
                AchievementManager.UnlockAchievement("CHAPTER_1_COMPLETE");
            }
            else if (commands[0] == "Chapter2Complete")
            {
                AchievementManager.UnlockAchievement("CHAPTER_2_COMPLETE");
            }
            else if (commands[0] == "SteamAchievement")
            {
                // The second word is passed through as the achievement key; any other word count
                // is ignored without a message.
                if (commands.Length == 2)
                    AchievementManager.UnlockAchievement(commands[1]);
            }
            else if (commands[0] == "UpdateMainQuestProgress")
            {
                // Without a CombatManager instance this branch does nothing.
                if (CombatManager.Instance)
                {
                    var storage = CombatManager.Instance.CurrentPlayer.GetComponent<PlayerLocalDataStorage>();
                    if (storage)
                        storage.UpdateMainQuestProgress();
                }
                
            }
            else if (commands[0] == "UpdateStartingPotionCount")
            {
                if (CombatManager.Instance)
                {
                    var storage = CombatManager.Instance.CurrentPlayer.GetComponent<PlayerLocalDataStorage>();
                    if (storage)
                        storage.UpdateLv1PotionCount();
                }
            }
            else if (commands[0] == "ChangeChapter")
            {
                // A missing argument makes the index throw, and a non-numeric one makes int.Parse
                // throw; the catch below logs both.
                var storage = CombatManager.Instance.CurrentPlayer.GetComponent<PlayerLocalDataStorage>();
                if (storage)
                    storage.ChangeChapter(int.Parse(commands[1]));
            }
            else if (commands[0] == "ShowSapphireIndicator")
            {
                UIManager.Instance.GetElement<UI_SapphireIndicator>().Show();
            }
            else if (commands[0] == "EarlyAccessEnd")
            {
                // The popup path is taken only when the current EAPhase is at or below the given
                // phase; for example, with EAPhase 2, "EarlyAccessEnd 3" passes and
                // "EarlyAccessEnd 1" does not.
                if (commands.Length == 2 && int.TryParse(commands[1], out var phase) && DungeonManager.EAPhase <=  phase)
                {
                    string eaPhase = $"EarlyAccessPhase{phase}";
                    // The per-phase flag in the current save means the popup appears at most once
                    // per phase for that save.
                    if (!SaveManager.Current.GetBool(eaPhase))
                    {
                        SaveManager.Current.SetBool(eaPhase, true);
                        
                        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenEarlyAccessPopup();
                    }
                }
            }
            else if (commands[0] == "ChangeRace")
            {
                // An unknown race ID only logs a warning. A known one restarts the game with that
                // race if the network manager is an BratavexNetworkManager.
                if (commands.Length == 2 && int.TryParse(commands[1], out var raceID))
                {
                    RaceEntity race = RaceDatabase.FindById(raceID);

                    if (race != null)
                    {
                        BratavexNetworkManager bratavexNetworkManager = BratavexNetworkManager.singleton as BratavexNetworkManager;
                        if (bratavexNetworkManager != null) 
                            bratavexNetworkManager.RestartGame(false, raceID);
                    }
                    else
                    {
                        Debug.LogWarning($"Race with ID {raceID} not found");
                    }
                }
            }
            else if (commands[0] == "MoveStage")
            {
                // The path is taken as one word, so a path containing spaces fails this word count
                // check and nothing happens.
                if (commands.Length == 2)
                {
                    var path = commands[1];
                    if (CombatManager.Instance && CombatManager.Instance.CurrentPlayer)
                    {
                        CombatManager.Instance.CurrentPlayer.RequestMoveStageOnConversation(path);
                    }
                    else
                    {
                        Debug.LogError("PlayerAvatar not found");
                    }
                }
            }
            else
            {
                // Any unknown first word ends here, including an empty function string, which
                // splits into a single empty word.
                Debug.LogError("Custom cmd Does not found");
            }
        }
        catch (System.Exception e)
        {
            // Exceptions are logged rather than rethrown, so the node still completes and MoveNext
            // can run.
            Debug.LogError(e);
        }
    }
    
        
    public override ConversationNode MoveNext()
    {
        var port = GetOutputPort("to"); 
        
        return (ConversationNode) port.Connection.node;
    }
}

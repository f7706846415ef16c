/*
 * Runs a named command typed into the node as text. The text is split on single spaces; the first
 * word picks a case and any later words are its arguments, for example 'ChangeChapter 2' gives the
 * chapter 2. Each command calls into save, achievement, player data or UI singletons, and the step
 * then waits 0.1 seconds before following its single output.
 */
using System.Collections;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 기타/컷씬 커스텀 스크립트", 1000)]
public class CutSceneCustomScript : CutSceneNode
{
    [TextArea] public string function = "";
    [Input(typeConstraint = TypeConstraint.Strict)] public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)] public CutSceneEmpty to;

    public override IEnumerator DoMicroEvent()
    {
        // Text with no space gives one element, so param[0] is the whole string and commands that
        // check for an argument see Length 1.
        string[] param = function.Split(' ');

        switch (param[0])
        {
            case "SetActiveProp":
                break;
            case "Save":
                {
                    SaveManager.Save();
                }
                break;
            case "Chapter1Complete":
                {
                    AchievementManager.UnlockAchievement("CHAPTER_1_COMPLETE");
                }
                break;
            case "Chapter2Complete":
                {
                    AchievementManager.UnlockAchievement("CHAPTER_2_COMPLETE");
                }
                break;
            case "SteamAchievement":
                {
                    // Requires exactly one argument after the command word; otherwise nothing is
                    // unlocked.
                    if (param.Length == 2)
                    {
                        // The argument is passed on unchanged as the achievement id.
                        AchievementManager.UnlockAchievement(param[1]);
                    }
                }
                break;
            case "UpdateMainQuestProgress":
                {
                    if (CombatManager.Instance)
                    {
                        var db = CombatManager.Instance.CurrentPlayer.GetComponent<PlayerLocalDataStorage>();
                        if (db)
                        {
                            db.UpdateMainQuestProgress();
                        }
                    }
                }
                break;
            case "UpdateStartingPotionCount":
                {
                    if (CombatManager.Instance)
                    {
                        var db = CombatManager.Instance.CurrentPlayer.GetComponent<PlayerLocalDataStorage>();
                        if (db)
                        {
                            db.UpdateLv1PotionCount();
                        }
                    }
                }
                break;
            case "ChangeChapter":
                {
                    var db = CombatManager.Instance.CurrentPlayer.GetComponent<PlayerLocalDataStorage>();
                    if (db && param.Length > 1 && int.TryParse(param[1], out var chapter))
                    {
                        db.ChangeChapter(chapter);
                    }
                }
                break;
            case "ShowSapphireIndicator":
                {
                    UIManager.Instance.GetElement<UI_SapphireIndicator>().Show();
                }
                break;
            case "EarlyAccessEnd":
                {
                    // Fires once per phase: the phase must parse, be at least
                    // DungeonManager.EAPhase and not yet be marked in the current save, e.g.
                    // 'EarlyAccessEnd 3' sets EarlyAccessPhase3 to true and opens the popup, and
                    // running it again does nothing.
                    if(param.Length == 2 && int.TryParse(param[1], out var phase) && phase >= DungeonManager.EAPhase && !SaveManager.Current.GetBool("EarlyAccessPhase"+phase))
                    {
                        SaveManager.Current.SetBool("EarlyAccessPhase"+phase,true);
                        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenEarlyAccessPopup();
                    }
                }
                break;
            case "ReviveSelf":
                {
                    if (CombatManager.Instance)
                    {
                        var player = CombatManager.Instance.CurrentPlayer;
                        // Revives only a dead current player, and only while the game-over label
                        // is closed.
                        if (player && player.IsDead && UIManager.Instance)
                        {
                            var gameOverLabel = UIManager.Instance.GetElement<UI_GameOverLabel>();
                            if(gameOverLabel && !gameOverLabel.IsOpened)
                            {
                                player.CmdRevive(1f);
                            }
                        }
                    }
                }
                break;
            // Unknown command words only log a warning; the step still waits before moving on.
            default:
                Debug.LogWarning("Custom cmd Does not found");
                break;
        }

        // Fixed short pause so every command step takes the same time regardless of which case
        // ran.
        yield return new WaitForSeconds(0.1f);
    }

    public override CutSceneNode MoveNext()
    {
        NodePort port = GetOutputPort("to").Connection;
        if (port != null)
        {
            return port.node as CutSceneNode;
        }

        return null;
    }
}

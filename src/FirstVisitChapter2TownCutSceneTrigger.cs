using UnityEngine;

// Token: 0x02000291 RID: 657
public class FirstVisitChapter2TownCutSceneTrigger : MonoBehaviour
{
    // Token: 0x0600132C RID: 4908 RVA: 0x0005C62D File Offset: 0x0005A82D
    private void LateUpdate()
    {
        if (!this.cutScenePlayer.IsPlayable)
        {
            return;
        }
        // The 0.3 s delay only counts frames in which the cutscene player is playable.
        if (!this.delayTimer.Update(Time.deltaTime))
        {
            return;
        }
        if (!SaveManager.Current.GetBool("FirstVisitChapter2Town", false))
        {
            return;
        }
        // Clearing the flag before playing makes the cutscene run once per save.
        SaveManager.Current.SetBool("FirstVisitChapter2Town", false);
        this.cutScenePlayer.PlayCutScene();
    }

    // Token: 0x04000E84 RID: 3716
    public CutScenePlayer cutScenePlayer;

    // Token: 0x04000E85 RID: 3717
    public Timer delayTimer = new Timer(0.3f, false, false);
}

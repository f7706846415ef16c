using UnityEngine;

// Token: 0x020002A3 RID: 675
public class FruitSkewerSelector : MonoBehaviour
{
    // Token: 0x0600137B RID: 4987 RVA: 0x0005E698 File Offset: 0x0005C898
    public void OpenUI(GameObject actor)
    {
        // Returning when the panel is already open stops a second Open call.
        if (UIManager.Instance.GetElement<UI_FruitSkewerPanel>().IsOpened)
        {
            return;
        }
        UIManager.Instance.GetElement<UI_FruitSkewerPanel>().Open();
    }
}

/*
 * Opens the costume panel when its Interactable is used, and shows a costume tutorial popup at
 * most once per instance. Update waits until no boss panel, fade, loading screen, cutscene or
 * multi-image box is active, and only then advances the 5 second delay timer. When the timer
 * fires, the popup opens only if the save shows at least two deaths and the tutorial flag is still
 * set. showPopup is set either way, so the check never repeats.
 */
using UnityEngine;

public class CostumeSelector : MonoBehaviour
{
    private Interactable interactable;

    [UnityEngine.Header("Tutorial Popup")]
    public Timer popupDelayTimer = new Timer(5f);
    public RectTransform[] popupImagePrefabs = new RectTransform[0];
    public RectTransform[] popupTextPrefabs = new RectTransform[0];
    [UnityEngine.Space(5f)]
    public LocalizedString popupTitle;

    private bool showPopup;

    private void Awake()
    {
        interactable = GetComponent<Interactable>();
        interactable.OnInteraction += HandleInteraction;
    }

    private void Update()
    {
        if (!showPopup)
        {
            if (UIManager.Instance.GetElement<UI_BossPanel>().IsOpened) return;
            if (ScreenFader.Instance == null || ScreenFader.Instance.IsFading || GameCamera.Instance.Observer.loadingScreenType != -1) return;
            
            if(CutScenePlayer.Current == null && !UIManager.Instance.GetElement<UI_MessageBox_MultiImageYes>().IsOpened)
            {
                if(popupDelayTimer.Update(Time.deltaTime))
                {
                    if (SaveManager.Current.GetInt("DeathCount", 0) >= 2 && SaveManager.Current.GetBool("CostumeTutorial", true))
                    {
                        UIManager.Instance.GetElement<UI_MessageBox_MultiImageYes>().Open(popupTitle.ToString(), popupImagePrefabs, popupTextPrefabs, () =>
                        {
                            // The flag is cleared and saved only inside the confirm callback, so
                            // the tutorial keeps appearing on later loads until it is confirmed.
                            SaveManager.Current.SetBool("CostumeTutorial", false);
                            SaveManager.Save();
                        });
                    }

                    showPopup = true;
                }
            }
        }
    }

    private void OnDestroy()
    {
        interactable.OnInteraction -= HandleInteraction;
    }

    private void HandleInteraction(GameObject actor)
    {
        UIManager.Instance.GetElement<UI_CostumePanel>().Open();
    }
}

/*
 * Shows a pop-up naming a newly reached stat category and runs it through a timed fade. Opening
 * resets the timers and keeps the pop-up invisible until no UI control stack is active. It then
 * plays the sound, fades in over 0.44 seconds, holds for 5.5 seconds, fades out and closes itself.
 * SetCategory stores the category key so that a language change can redraw the localized name.
 */
using UnityEngine;
using TMPro;
using Mirror;
using FMODUnity;

public class UI_NewStatCategory : UIBase, IUIPlayerSettable
{
    public CanvasGroup canvasGroup;
    public TextMeshProUGUI nameText;
    /// <summary>
    /// -1 waiting, 0 fading in, 1 holding, 2 fading out.
    /// </summary>
    private int fadeState;
    public UnitAvatar avatar;
    public StudioEventEmitter soundEvent;
    private Timer fadeInTimer = new Timer(0.44f);
    private Timer waitingTimer = new Timer(5.5f);
    public LocalizedString categoryName_DarkCloud = new LocalizedString("UI_StatsCategory_DarkCloud");
    public LocalizedString categoryName_FlameGround = new LocalizedString("UI_StatsCategory_FlameGround");
    private string currentCategory = "";

    private void OnEnable()
    {
        LocalizationManager.Instance.OnLanguageChanged += OnLanguageChanged;
    }

    private void OnDisable()
    {
        LocalizationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
    }

    private void Update()
    {
        // Stays invisible until UIManager exists and has no control stack open; only then do the
        // sound and the fade-in begin.
        if (fadeState == -1)
        {
            if(UIManager.Instance && UIManager.Instance.CurrentControlStack == null)
            {
                if (soundEvent)
                {
                    soundEvent.Play();
                }
                fadeState = 0;
            }
        }
        else if(fadeState == 0)
        {
            if (fadeInTimer.Update(Time.deltaTime))
            {
                fadeState = 1;
                canvasGroup.alpha = 1f;
            }
            else
            {
                canvasGroup.alpha = fadeInTimer.Ratio;
            }
        }
        else if(fadeState == 1)
        {
            if(waitingTimer.Update(Time.deltaTime))
            {
                fadeState = 2;
            }
            canvasGroup.alpha = 1f;
        }
        else if(fadeState == 2)
        {
            // Reuses fadeInTimer, advanced three times faster than during the fade-in.
            if(fadeInTimer.Update(Time.deltaTime * 3))
            {
                canvasGroup.alpha = 0f;
                Close();
            }
            else
            {
                canvasGroup.alpha = 1f - fadeInTimer.Ratio;
            }
        }
    }

    public override void OnOpened()
    {
        base.OnOpened();

        // Resetting here lets a reopened pop-up restart from state -1 with fresh timers.
        fadeInTimer.SetTimer(0f);
        waitingTimer.SetTimer(0f);
        fadeState = -1;
        canvasGroup.alpha = 0f;
    }

    public override void OnClosed()
    {
        base.OnClosed();
    }

    public void Connect(GameObject playerObject)
    {
        this.avatar = playerObject.GetComponent<UnitAvatar>();
    }

    public void Disconnect()
    {
        this.avatar = null;
    }

    public void SetCategory(string categoryName)
    {
        currentCategory = categoryName;
        // Keys must match exactly. Any other key shows empty text, but it is still stored and
        // reused on language changes.
        switch (categoryName)
        {
            case "DARKCLOUD":
                nameText.text = categoryName_DarkCloud.ToString();
                break;
            case "FLAMEGROUND":
                nameText.text = categoryName_FlameGround.ToString();
                break;
            default:
                nameText.text = "";
                break;
        }
    }

    private void HandleNewCategoryAcquired(string categoryName)
    {
        // Closing first makes the following Open run OnOpened again, restarting the sequence for
        // the new category; SetCategory runs before Open so the name is set before the pop-up
        // appears.
        if (IsOpened)
        {
            Close();
        }
        SetCategory(categoryName);
        Open();
    }

    private void OnLanguageChanged(string cultureAndLanguage)
    {
        SetCategory(currentCategory);
    }
}

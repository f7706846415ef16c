/*
 * Plays a chapter title card through numbered phases. In phase 1 the title fades in over a second
 * while the open timer runs. When it fires the background animator is activated. In phase 2 the
 * background fades in while the close timer runs. In phase 3 both fade out, then everything resets
 * and the object deactivates. Chapter changes from the connected player's local storage start the
 * sequence. While a control stack is open the card is hidden and paused. Finishing chapter 4 in
 * early-access phase 2 shows a popup once per save.
 */
using TMPro;
using UnityEngine;

public class UI_NewChapterNoti : MonoBehaviour, IUIBase, IUIPlayerSettable
{
    public Timer openWaitTimer = new Timer(4f);
    public Timer closeWaitTimer = new Timer(4f);

    /// <summary>
    /// 0 is closed, 1 is title fade-in, 2 is background fade-in and hold, and 3 is fade-out.
    /// </summary>
    private int openedPhase = 0;
    private float openedAlpha = 0f;
    private float bgAlpha = 0f;

    public CanvasGroup bg;
    public Animator2D_UI bgAnimator;

    public CanvasGroup canvasGroup;

    private PlayerLocalDataStorage playerLocalDataStorage;
    public TextMeshProUGUI chapterNameText;

    public LocalizedString prologueName;
    public LocalizedString chapter1Name;
    public LocalizedString chapter2Name;
    public LocalizedString chapter3Name;
    public LocalizedString chapter4Name;

    private int chapter = 0;


    public bool IsOpened => openedPhase > 0;
    public bool CanBeSearchedByTypeHash => true;

    private void Update()
    {
        // Returning early pauses the phases and timers, and bg keeps its last alpha because only
        // the title group is hidden.
        if(UIManager.Instance && UIManager.Instance.CurrentControlStack != null)
        {
            canvasGroup.alpha = 0f;
            return;
        }

        if (openedPhase == 1)
        {
            openedAlpha += Time.deltaTime;
            if (openedAlpha >= 1f)
                openedAlpha = 1f;

            
            // Timers were reset to zero in Open, so each showing waits the full time again.
            if(openWaitTimer.Update(Time.deltaTime))
            {
                bgAnimator.gameObject.SetActive(true);
                openedPhase = 2;
            }
        }
        else if (openedPhase == 2)
        {
            bgAlpha += Time.deltaTime * 2f;

            if (bgAlpha >= 1f)
                bgAlpha = 1f;

            if (closeWaitTimer.Update(Time.deltaTime))
            {
                openedPhase = 3;
            }
        }
        else if(openedPhase == 3)
        {
            bgAlpha -= Time.deltaTime * 2f;

            if (bgAlpha <= 0f)
                bgAlpha = 0f;

            // At 2 per second a full title fades in 0.5 seconds, which also brings a full
            // background to 0. The phase ends on the title alpha alone.
            openedAlpha -= Time.deltaTime * 2f;

            if (openedAlpha <= 0f)
            {
                openedPhase = 0;
                openedAlpha = 0f;
                bgAnimator.SetEntryState();
                // Deactivation stops Update until Open activates the object again.
                gameObject.SetActive(false);

                if(chapter == 4)
                {
                    // The save flag makes the early-access popup appear only once per save.
                    if(DungeonManager.EAPhase == 2 && !SaveManager.Current.GetBool("EarlyAccessPhase2", false))
                    {
                        SaveManager.Current.SetBool("EarlyAccessPhase2", true);
                        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenEarlyAccessPopup();
                    }
                }
            }
        }

        bg.alpha = bgAlpha;
        canvasGroup.alpha = openedAlpha;
    }

    /// <summary>
    /// Ignores the root it is given.
    /// </summary>
    public void SetRoot(UIRoot parent)
    {
        
    }

    /// <summary>
    /// Calling Open while a card is showing restarts the sequence from phase 1 with zero alpha.
    /// </summary>
    public void Open()
    {
        gameObject.SetActive(true);
        bgAnimator.gameObject.SetActive(false);
        openedPhase = 1;
        openWaitTimer.SetTimer(0f);
        closeWaitTimer.SetTimer(0f);
        openedAlpha = 0f;
        canvasGroup.alpha = 0f;
        bgAlpha = 0f;
    }

    public void Close()
    {
        // Jumps to the fade-out phase; this has no effect while closed.
        if (openedPhase > 0)
            openedPhase = 3;
    }

    public void Connect(GameObject playerObject)
    {
        playerLocalDataStorage = playerObject.GetComponent<PlayerLocalDataStorage>();

        // Disconnect assumes this subscription was made, since it unsubscribes from the stored
        // storage.
        playerLocalDataStorage.OnChapterChangedClientside += OnChapterChanged;
    }

    public void Disconnect()
    {
        playerLocalDataStorage.OnChapterChangedClientside -= OnChapterChanged;
        playerLocalDataStorage = null;
    }


    /// <summary>
    /// Open runs before the text is set. A chapter outside 0 to 4 still opens the card but keeps
    /// the previous name.
    /// </summary>
    private void OnChapterChanged(int chapter)
    {
        this.chapter = chapter;

        Open();

        if (chapter == 0)
        {
            chapterNameText.text = prologueName.ToString();
        }
        else if (chapter == 1)
        {
            chapterNameText.text = chapter1Name.ToString();
        }
        else if (chapter == 2)
        {
            chapterNameText.text = chapter2Name.ToString();
        }
        else if (chapter == 3)
        {
            chapterNameText.text = chapter3Name.ToString();
        }
        else if (chapter == 4)
        {
            chapterNameText.text = chapter4Name.ToString();
        }
    }
}

/*
 * Fades a canvas group in and out in a repeating pulse while the connected avatar is dead, more
 * than one player is listed and no control stack is open; otherwise it fades the group out
 * quickly. Each pulse rises at 1.5 per second and holds at full alpha until the timer fires. It
 * then falls to zero and rises again.
 */
using UnityEngine;

public class UI_MultiplayHelpMessage : UIBase, IUIPlayerSettable
{
    public CanvasGroup canvasGroup;

    public Timer alphaWaveTimer = new Timer(2f);
    private int waveDir = 1;
    private int isVisible = 1;

    private PlayerAvatar connectedAvatar;
    private float visibleAlpha;

    public void Connect(GameObject playerObject)
    {
        connectedAvatar = playerObject.GetComponent<PlayerAvatar>();
    }

    public void Disconnect()
    {
        connectedAvatar = null;
    }

    private void Update()
    {
        if (isVisible > 0 &&
            PlayerSpawner.MultiplayerList.Count > 1 &&
            connectedAvatar &&
            connectedAvatar.IsDead &&
            UIManager.Instance.CurrentControlStack == null)
        {
            // At 1.5 per second a rise from 0 to 1 takes about 0.67 seconds, and a fall takes the
            // same.
            visibleAlpha += Time.deltaTime * 1.5f * waveDir;

            if (waveDir > 0)
            {
                if (visibleAlpha > 1)
                {
                    visibleAlpha = 1;

                    // The timer only advances while the alpha is held at 1, so the hold length
                    // comes from the timer alone.
                    if (alphaWaveTimer.Update(Time.deltaTime))
                    {
                        waveDir = -1;
                    }
                }
            }
            else
            {
                if (visibleAlpha < 0)
                {
                    visibleAlpha = 0;
                    waveDir = 1;
                }
            }
        }
        else
        {
            // The fade-out runs at 5 per second, so full alpha clears in 0.2 seconds. waveDir is
            // left as it is, so a later pulse resumes in that direction.
            visibleAlpha -= Time.deltaTime * 5;
            if(visibleAlpha < 0)
            {
                visibleAlpha = 0;
            }
        }

        canvasGroup.alpha = visibleAlpha;
    }
}

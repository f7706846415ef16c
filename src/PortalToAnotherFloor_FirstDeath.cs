/*
 * Turns a floor portal into a one-time scripted return. Until the destiny switch
 * DisableFirstDeathScene is set, using the portal plays a flash, a glitch and a white loading
 * fade, then moves the player and sets that switch. After that, later uses fall back to the normal
 * PortalToAnotherFloor behaviour. A locked flag blocks re-entry while the sequence runs, and
 * CheckInteractable also reports it to the Interactable.
 */
using System.Collections;
using UnityEngine;

public class PortalToAnotherFloor_FirstDeath : PortalToAnotherFloor
{
    [Header("First Death")]
    public GameObject loadingScreenPrefab;
    public bool setTime;
    public float time;

    private bool locked;
    private Coroutine coroutine;

    protected override void Awake()
    {
        // base.Awake has to run first because it assigns interactable.
        base.Awake();
        interactable.CheckInteractable += CheckInteractable;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        interactable.CheckInteractable -= CheckInteractable;
    }

    private void OnEnable()
    {
        locked = false;
    }

    private void OnDisable()
    {
        // Stopping the coroutine leaves locked as it was; OnEnable clears it when the object is
        // enabled again.
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
        }

        coroutine = null;
    }


    bool CheckInteractable()
    {
        return !locked;
    }

    protected override void HandleInteraction(GameObject actor)
    {
        if (locked) return;

        if (!SwitchManager.GetDestinySwitch("DisableFirstDeathScene"))
        {
            locked = true;
            coroutine = StartCoroutine(ReturnTown(actor));
        }
        else
        {
            base.HandleInteraction(actor);
        }
    }

    IEnumerator ReturnTown(GameObject actor)
    {
        // Only the actor the camera observes gets the sequence; any other actor just releases the
        // lock without moving.
        if (actor == GameCamera.Instance.Observer.gameObject)
        {
            PlayerAvatar player = GameCamera.Instance.Observer;

            UIManager.Instance.GetElement<UI_FlashScreen>().Flash(new Color(1, 1, 1, 0.6f), 1f, EFlashScreenTImeType.SCALED);

            yield return new WaitForSeconds(1f);

            GameCamera.Instance.glitch.Play(1);

            yield return new WaitForSeconds(1f);

            ScreenFader.Instance.SetFadingScreen(loadingScreenPrefab);
            ScreenFader.Instance.SetFadeColor(Color.white, false);
            ScreenFader.Instance.FadeOut(ScreenFader.ScreenType.None, () =>
            {
                locked = false;

                FloorData floor = DungeonManager.Instance.FindFloorByName(floorName);
                // The travel flags here are fixed values rather than recordHistory, allowSave and
                // keepPrevFloor, and this path skips the base class's switch gate.
                DungeonManager.Instance.MoveFloor(player, floor.guid, spawnPoint, 0, true, true, false, false);

                SwitchManager.SetDestinySwitch("DisableFirstDeathScene", true, false);
                if (setTime)
                {
                    DungeonManager.Instance.SetTime(time);
                }
            }, true, 0.5f, 1.5f, 1.5f);
        }
        else
        {
            locked = false;
        }
    }
}

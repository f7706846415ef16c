using FMODUnity;
using UnityEngine;
using UnityEngine.SceneManagement;

// Token: 0x02000335 RID: 821
[RequireComponent(typeof(MiracleSelector))]
public class GoToFloorAfterGetMiracle : MonoBehaviour
{
    // Token: 0x0400112F RID: 4399
    public StudioEventEmitter fadeSoundEvent;

    // Token: 0x04001130 RID: 4400
    public string floorName = "";

    // Token: 0x04001131 RID: 4401
    public string targetSpawnPoint = "STARTINGPOINT";

    // Token: 0x04001132 RID: 4402
    public float fadingSpeed = 2.2f;

    // Token: 0x04001133 RID: 4403
    public float fadeInWaitTime = 2.2f;

    // Token: 0x04001134 RID: 4404
    private MiracleSelector miracleSelector;

    // Token: 0x06001614 RID: 5652 RVA: 0x0006A403 File Offset: 0x00068603
    private void Awake()
    {
        this.miracleSelector = base.GetComponent<MiracleSelector>();
        // RequireComponent guarantees the selector exists here; the handler is removed again in
        // OnDestroy.
        this.miracleSelector.OnSelectMiracle += this.GoToFloor;
    }

    // Token: 0x06001615 RID: 5653 RVA: 0x0006A423 File Offset: 0x00068623
    private void OnDestroy()
    {
        this.miracleSelector.OnSelectMiracle -= this.GoToFloor;
    }

    // Token: 0x06001616 RID: 5654 RVA: 0x0006A43C File Offset: 0x0006863C
    private void GoToFloor()
    {
        // Runs on every OnSelectMiracle. The BGM stops even when no fade sound is assigned.
        SoundManager.Instance.StopBGM();
        if (this.fadeSoundEvent)
        {
            this.fadeSoundEvent.Play();
        }
    }
}

/*
 * DeleteSaveFiles only plays the assigned FMOD reset sound when one is set; no save data is
 * touched here.
 */
using FMODUnity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UI_SaveFileResetButton : MonoBehaviour
{
    public FMODUnity.StudioEventEmitter resetSoundEvent;

    public void DeleteSaveFiles()
    {
        if (resetSoundEvent)
        {
            resetSoundEvent.Play();
        }
    }
}

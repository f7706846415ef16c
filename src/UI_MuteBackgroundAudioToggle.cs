/*
 * Binds a toggle to the "Volume_MuteBackgroundAudio" option. It loads the saved value on enable
 * and writes each new value back through SetListenState.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_MuteBackgroundAudioToggle : MonoBehaviour
{
    public Toggle toggle;

    private void OnEnable()
    {
        if (toggle)
        {
            // Set without notify so that loading the value does not fire the toggle's change
            // listeners.
            toggle.SetIsOnWithoutNotify(OptionsBinding.Instance.Options.GetBool("Volume_MuteBackgroundAudio", false));
        }
    }

    public void SetListenState(bool value)
    {
        OptionsBinding.Instance.Options.SetBool("Volume_MuteBackgroundAudio", value);
    }
}

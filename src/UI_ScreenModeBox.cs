/*
 * Binds a horizontal selection box to the ScreenMode device option and shows a localized
 * description for the chosen index.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_ScreenModeBox : MonoBehaviour
{
    public LocalizedString[] valueDescriptions = new LocalizedString[0];
    public UI_LocalizationStringText valueText;
    public UI_HorizontalSelectionBox box;

    private void OnEnable()
    {
        box.OnValueChanged += HandleValueChanged;
        // The handler is subscribed before the saved value (default 0) is applied, so any event
        // ChangeValue raises reaches HandleValueChanged.
        box.ChangeValue(OptionsBinding.Instance.DeviceOptions.GetInt("ScreenMode", 0));
    }

    private void OnDisable()
    {
        box.OnValueChanged -= HandleValueChanged;
    }

    private void HandleValueChanged(int idx)
    {
        // idx indexes valueDescriptions directly, so it must be within that array's length.
        valueText.UpdateKey(valueDescriptions[idx].key);
        OptionsBinding.Instance.DeviceOptions["ScreenMode"] = idx;
    }
}

/*
 * Shows a localized description for the index picked in a horizontal selection box. Unlike
 * UI_ScreenModeBox, it neither seeds nor stores any option value.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_SelectCharacterClassBox : MonoBehaviour
{
    public LocalizedString[] valueDescriptions = new LocalizedString[0];
    public UI_LocalizationStringText valueText;
    public UI_HorizontalSelectionBox box;

    private void OnEnable()
    {
        box.OnValueChanged += HandleValueChanged;
    }

    private void OnDisable()
    {
        box.OnValueChanged -= HandleValueChanged;
    }

    private void HandleValueChanged(int idx)
    {
        // idx must be a valid index into valueDescriptions.
        valueText.UpdateKey(valueDescriptions[idx].key);
    }
}

/*
 * Sets a TextMeshPro text's font size from a base size times scaleFactor, then scales it by a
 * ratio chosen from the size category and the current resolution type. The base is the
 * defaultFontPointSize of the preset registered under the font asset's name, or PointSize when the
 * font has no preset or no font is set. OnEnable applies this only when the object has no
 * UI_LocalizationFontChanger; otherwise UpdateFontSize has to be called from outside.
 */
using TMPro;
using UnityEngine;

public class UI_PixelPerfectFontSizing : MonoBehaviour
{
    public const int PointSize = 10;

    public TextMeshProUGUI text;
    public EPixelPerfectFontSize fontSize;
    public float scaleFactor = 1f;

    UI_LocalizationFontChanger localizationFontChanger;

    private UI_LocalizationFontChanger GetLocalizationFontChanger()
    {
        // The lookup repeats on each call while the object has no changer, since a missing
        // component leaves the field null.
        if(!localizationFontChanger)
        {
            localizationFontChanger = GetComponent<UI_LocalizationFontChanger>();
        }
        return localizationFontChanger;
    }

    private void OnEnable()
    {
        if (!GetLocalizationFontChanger())
        {
            UpdateFontSize();
        }
    }

    public void UpdateFontSize()
    {
        if (!text)
        {
            return;
        }

        float localFontSize = text.fontSize;

        float targetPointSize = 0;

        if (text.font)
        {
            if (LocalizationManager.Instance.fontMaterialPresets.TryGetValue(text.font.name, out FontMaterials fontMaterial))
            {
                targetPointSize = fontMaterial.defaultFontPointSize * scaleFactor;
            }
            else
            {
                targetPointSize = PointSize * scaleFactor;
            }
        }
        else
        {
            targetPointSize = PointSize * scaleFactor;
        }

        // Worked with base 10 and scaleFactor 1: Small gives 7.5 on QHD, 10 on HD with the
        // FontSizing option at 1, and about 6.67 otherwise; any size not listed below keeps the
        // base.
        switch (this.fontSize)
        {
            case EPixelPerfectFontSize.Small:

                if (DisplayManager.CurrentResolutionType == DisplayManager.ResolutionType.QHD)
                {
                    targetPointSize = targetPointSize * 0.75f;
                }
                else if (DisplayManager.CurrentResolutionType == DisplayManager.ResolutionType.HD)
                {
                    if (OptionsBinding.Instance && OptionsBinding.Instance.Options.GetInt("FontSizing", 0) == 1)
                    {
                        targetPointSize = targetPointSize * (1);
                    }
                    else
                    {
                        targetPointSize = targetPointSize * (20f / 30f);
                    }
                }
                else
                {
                    targetPointSize = targetPointSize * (20f / 30f);
                }
                break;

            case EPixelPerfectFontSize.Large:
                if (DisplayManager.CurrentResolutionType == DisplayManager.ResolutionType.QHD)
                {
                    targetPointSize = targetPointSize * 1.25f;
                }
                else
                {
                    // Large gives 12.5 on QHD and about 13.33 elsewhere from a base of 10.
                    targetPointSize = targetPointSize * (40f / 30f);
                }
                break;

            case EPixelPerfectFontSize.ExtraLarge:
                if (DisplayManager.CurrentResolutionType == DisplayManager.ResolutionType.QHD)
                {
                    targetPointSize = targetPointSize * 1.5f;
                }
                else
                {
                    targetPointSize = targetPointSize * (50f / 30f);
                }
                break;

            case EPixelPerfectFontSize.SuperExtraLarge:
                // SuperExtraLarge doubles the base on every resolution.
                targetPointSize = targetPointSize * (60f / 30f);
                break;

            // ExtraSmall gives 2.5 on QHD, 5 on HD and about 3.33 elsewhere from a base of 10.
            case EPixelPerfectFontSize.ExtraSmall:
                if (DisplayManager.CurrentResolutionType == DisplayManager.ResolutionType.QHD)
                {
                    targetPointSize = targetPointSize * 0.25f;
                }
                else if (DisplayManager.CurrentResolutionType == DisplayManager.ResolutionType.HD)
                {
                    targetPointSize = targetPointSize * 0.5f;
                }
                else
                {
                    targetPointSize = targetPointSize * (10f / 30f);
                }
                break;
        }

        // Assigning only when the size differs avoids making TextMeshPro rebuild an unchanged
        // text.
        if(!Mathf.Approximately(localFontSize, targetPointSize))
        {
            text.fontSize = targetPointSize;
        }
    }
}

/*
 * Fills one row of a category list: the category name with its current and highest combo counts,
 * the default effect text, and one line per combo threshold, colored by whether the current count
 * reaches it. The combo effect comes from the live instance when one is passed, otherwise from the
 * component on the category's combo effect prefab. Update pulses the effect text and the
 * next-effect icon in the addition color. Initialize can also collect the link IDs found in both
 * texts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UI_ItemCategoryElement : MonoBehaviour
{
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI effectText;
    public TextMeshProUGUI defaultEffectText;

    public Image nextEffectIcon;
    public Color additionColor = Color.yellow;

    private float alpha = 1f;

    private void Update()
    {
        // The sine is mapped from -1..1 to a brightness of 0.5..1.0: at sin 1 it gives 2 * 0.25 +
        // 0.5 = 1, at sin -1 it gives 0.5, with a period of about 1.57 seconds. Brightness scales
        // only the RGB channels; the color's own alpha stays 1.
        alpha = (Mathf.Sin(Time.time * 4f) + 1f) * 0.25f + 0.5f;
        effectText.color = new Color(additionColor.r * alpha, additionColor.g * alpha, additionColor.b * alpha, 1f);
        nextEffectIcon.color = new Color(additionColor.r * alpha, additionColor.g * alpha, additionColor.b * alpha, 1f);
    }

    public void Initialize(string category, UnitAvatar avatar, ComboEffectBase comboEffectInstance, int currentComboCount, bool expectAddition, HashSet<string> containedDetailKeywords)
    {
        ItemCategoryEntity cat = ItemDatabase.FindItemCategory(category);

        bool icon = false;

        StringBuilder builder = new StringBuilder();
        char deliminator = '-';
        int totalEffectCount = 0;

        // A passed instance is used when present. Otherwise the component on the category's prefab
        // is used, which needs the category to exist and have a comboEffectPrefab set.
        if (comboEffectInstance != null)
        {
            ComboEffectBase ce = comboEffectInstance;

            // Keys are combo thresholds and come in ascending order from the SortedDictionary.
            // With keys 2, 4 and 6 and a current count of 3, the (2) line is white, the (4) and
            // (6) lines are grey, and the name ends with (3 / 6).
            SortedDictionary<int, List<string>> effectData = ce.BuildEffectData(avatar);
            defaultEffectText.text = ce.GetDefaultEffectString();
            foreach (var data in effectData)
            {
                string effectCountString = string.Join(", ", data.Value).TrimEnd();

                if (data.Key <= currentComboCount)
                {
                    builder.AppendLine($"<color=white>({data.Key}) {effectCountString}</color>");
                }
                else if (data.Key > currentComboCount)
                {
                    builder.AppendLine($"<color=grey>({data.Key}) {effectCountString}</color>");
                }

                totalEffectCount = Mathf.Max(totalEffectCount, data.Key);
            }
        }
        else
        {
            ComboEffectBase pce = cat.comboEffectPrefab.GetComponent<ComboEffectBase>();

            SortedDictionary<int, List<string>> effectData = pce.BuildEffectData(avatar);
            defaultEffectText.text = pce.GetDefaultEffectString();
            foreach (var data in effectData)
            {
                string effectCountString = string.Join(", ", data.Value).TrimEnd();

                if (data.Key <= currentComboCount)
                {
                    builder.AppendLine($"<color=white>({data.Key}) {effectCountString}</color>");
                }
                else if (data.Key > currentComboCount)
                {
                    builder.AppendLine($"<color=grey>({data.Key}) {effectCountString}</color>");
                }

                totalEffectCount = Mathf.Max(totalEffectCount, data.Key);
            }
        }

        nameText.text = cat.categoryName.ToString() + $" ({currentComboCount} / {totalEffectCount})";
        effectText.text = builder.ToString().Trim();
        // The mesh is rebuilt now so textInfo describes the new text before its lines or links are
        // read.
        effectText.ForceMeshUpdate();
        if (!icon)
        {
            nextEffectIcon.gameObject.SetActive(false);
        }
        else
        {
            nextEffectIcon.gameObject.SetActive(true);

            // 왼쪽 아이콘
            TMP_TextInfo textInfo = effectText.textInfo;
            foreach (var line in textInfo.lineInfo)
            {
                if (line.firstCharacterIndex >= textInfo.characterInfo.Length)
                {
                    continue;
                }
                if (textInfo.characterInfo[line.firstCharacterIndex + 1].character != deliminator)
                {
                    continue;
                }

                // baseline은 해당 줄의 기준선이므로, 줄 높이의 일부를 더해 아이콘을 줄 가운데 쪽에 맞춤.
                float offset = line.baseline + (line.lineHeight * 0.33f);

                nextEffectIcon.rectTransform.anchoredPosition = new Vector2(1f, effectText.rectTransform.anchoredPosition.y + offset);
                break;
            }
        }

        // Both texts are rebuilt again and every link ID in them is added to the caller's set; the
        // HashSet drops duplicates across rows.
        if (containedDetailKeywords != null)
        {
            defaultEffectText.ForceMeshUpdate();
            effectText.ForceMeshUpdate();

            for (int i = 0; i < defaultEffectText.textInfo.linkCount; ++i)
            {
                var link = defaultEffectText.textInfo.linkInfo[i];
                containedDetailKeywords.Add(link.GetLinkID());
            }

            for (int i = 0; i < effectText.textInfo.linkCount; ++i)
            {
                var link = effectText.textInfo.linkInfo[i];
                containedDetailKeywords.Add(link.GetLinkID());
            }
        }
    }

}

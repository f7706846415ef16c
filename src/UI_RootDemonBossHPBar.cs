/*
 * Extends the boss HP bar to show one fill bar and one eye icon per Root Demon part. SetRootParts
 * supplies the parts, and UpdateHP walks them by index, so the part count must not exceed either
 * image array. When a bar's fill drops, UpdateHP spawns lost-bar feedback and moves one of the two
 * inherited hit effects to the new fill edge before restarting it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UI_RootDemonBossHPBar : UI_BossHPBar
{
    [Header("Root Demon")]
    private List<Unit_RootDemonPart> rootAvatars = new List<Unit_RootDemonPart>();
    public Image[] rootBarImages = new Image[3];
    public Image[] rootEyeImages = new Image[3];

    public void SetRootParts(Unit_RootDemonPart[] roots)
    {
        rootAvatars.Clear();
        rootAvatars.AddRange(roots);
    }

    protected override void UpdateHP()
    {
        for (int i = 0; i < rootAvatars.Count; i++)
        {
            var avatar = rootAvatars[i];
            float hpRatio = avatar.hp / avatar.MaxHp;
            // Only a decrease triggers effects; an increase only updates the fill.
            if (rootBarImages[i].fillAmount > hpRatio)
            {
                float lostAmount = rootBarImages[i].fillAmount - hpRatio;
                SpawnLostBarFx(rootBarImages[i].rectTransform, hpRatio, lostAmount);

                // A loss above 0.05 of the bar uses the big effect: fill 0.50 to 0.40 loses 0.10
                // and picks hpLostBigFx, while 0.50 to 0.47 loses 0.03 and picks hpLostFx.
                if (lostAmount > 0.05f)
                {
                    if (!hpLostBigFx.gameObject.activeSelf)
                        hpLostBigFx.gameObject.SetActive(true);
                    hpLostBigFx.transform.position = rootBarImages[i].rectTransform.position;
                    if (hpLostBigFx.transform is RectTransform bigFxRect)
                        bigFxRect.anchoredPosition += new Vector2(rootBarImages[i].rectTransform.sizeDelta.x * hpRatio, 0f);
                    hpLostBigFx.SetEntryState();
                }
                else
                {
                    if (!hpLostFx.gameObject.activeSelf)
                        hpLostFx.gameObject.SetActive(true);
                    hpLostFx.transform.position = rootBarImages[i].rectTransform.position;
                    if (hpLostFx.transform is RectTransform fxRect)
                        fxRect.anchoredPosition += new Vector2(rootBarImages[i].rectTransform.sizeDelta.x * hpRatio, 0f);
                    hpLostFx.SetEntryState();
                }
            }
            rootBarImages[i].fillAmount = hpRatio;
            // Eye visibility is refreshed every update from the part's IsEyeOpened flag.
            rootEyeImages[i].gameObject.SetActive(avatar.IsEyeOpened);
        }
    }
}

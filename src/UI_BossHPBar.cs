using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The boss's HP bar on the HUD, which its spawner opens when the fight starts: each frame the bar
/// follows the boss's HP, and what a hit takes off shows as a piece of bar falling away (the big
/// effect for more than 5% of the bar).
/// </summary>
public class UI_BossHPBar : MonoBehaviour
{
    public Image hpBarImage;
    public Image lostBarFxPrefab;
    public SimpleAnimator2D_FX hpLostFx;
    public SimpleAnimator2D_FX hpLostBigFx;

    protected UnitAI_BossBasic bossAI;

    public void SetBossAI(UnitAI_BossBasic ai)
    {
        bossAI = ai;
    }

    public void Open()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        Destroy(gameObject);
    }

    protected virtual void Update()
    {
        UpdateHP();
    }

    protected virtual void UpdateHP()
    {
        if (!bossAI || !bossAI.Avatar || !hpBarImage)
        {
            return;
        }
        float hpRatio = bossAI.Avatar.HpRatio;
        if (hpBarImage.fillAmount > hpRatio)
        {
            float lostAmount = hpBarImage.fillAmount - hpRatio;
            SpawnLostBarFx(hpBarImage.rectTransform, hpRatio, lostAmount);
            SimpleAnimator2D_FX fx = lostAmount > 0.05f ? hpLostBigFx : hpLostFx;
            if (fx)
            {
                fx.gameObject.SetActive(true);
                fx.transform.position = hpBarImage.rectTransform.position;
                fx.SetEntryState();
            }
        }
        hpBarImage.fillAmount = hpRatio;
    }

    /// <summary>The lost part of bar, from hpRatio to hpRatio + lostAmount of its width, falls away.</summary>
    protected void SpawnLostBarFx(RectTransform bar, float hpRatio, float lostAmount)
    {
        if (!lostBarFxPrefab)
        {
            return;
        }
        Image piece = Instantiate(lostBarFxPrefab, bar.position, Quaternion.identity, bar.parent);
        piece.rectTransform.sizeDelta = new Vector2(bar.sizeDelta.x * lostAmount, bar.sizeDelta.y);
        piece.rectTransform.anchoredPosition = bar.anchoredPosition + new Vector2(bar.sizeDelta.x * hpRatio, 0f);
        Destroy(piece.gameObject, 0.5f);
    }
}

/*
 * Shows a negotiation tooltip when the element is selected. Initialize must supply both shop and
 * buyer first; until then OnSelect does nothing. On selection it takes each side's Negotiation
 * stat, fills the localized template's DELTA, BUY and SELL keywords, and opens the shared common
 * tooltip at this transform plus offset. Deselecting or disabling only clears Showing.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class UI_NegotiationTooltipOpener : MonoBehaviour, ISelectHandler, IDeselectHandler, IUITooltipOpener
{
    private RectTransform _rectTransform;

    /// <summary>
    /// Looked up on first use and cached, and looked up again if the cached component is gone.
    /// </summary>
    public RectTransform rectTransform
    {
        get
        {
            if (!_rectTransform)
            {
                _rectTransform = GetComponent<RectTransform>();
            }
            return _rectTransform;
        }
    }
    public bool Showing { get; set; } = false;
    public UI_BaseTooltip LastTooltip { get; set; } = null;


    public LocalizedString negotiationTooltipText = new LocalizedString();

    public Vector2 offset = Vector2.zero;

    private UnitAvatar shop;
    private UnitAvatar buyer;

    public void Initialize(UnitAvatar shop, UnitAvatar buyer)
    {
        this.shop = shop;
        this.buyer = buyer;
    }

    private void OnDisable()
    {
        Showing = false;
    }


    public void OnSelect(BaseEventData eventData)
    {
        if (shop == null || buyer == null)
        {
            return;
        }

        int shopNoneValue = shop.GetCustomStat(ECustomStat.Negotiation);
        int buyerNoneValue = buyer.GetCustomStat(ECustomStat.Negotiation);

        // For example, buyer 5 and shop 3 give a DELTA of "2". Unity's Mathf.Sign returns 1 for 0,
        // so a zero difference is also shown in green and only a negative one in red.
        int valueDiff = buyerNoneValue - shopNoneValue;

        float buyRatio = ItemDatabase.GetNegoRatio(shop.GetCustomStat(ECustomStat.Negotiation), buyer.GetCustomStat(ECustomStat.Negotiation));
        float sellRatio = ItemDatabase.GetNegoSellRatio(shop.GetCustomStat(ECustomStat.Negotiation), buyer.GetCustomStat(ECustomStat.Negotiation));

        // The ratios become whole percentages with "F0", so a ratio of 0.85 shows as "85%".
        string context = Loc.Convert(negotiationTooltipText.ToString(),
            new Loc.KeywordValue("DELTA", valueDiff.ToString(), Mathf.Sign(valueDiff) > 0 ? Color.green: Color.red),
            new Loc.KeywordValue("BUY", (100f * buyRatio).ToString("F0") + "%", Color.yellow), new Loc.KeywordValue("SELL", (100f * sellRatio).ToString("F0") + "%", Color.yellow));


        var tooltipObject = new SimpleTooltipObject("", context);

        UIManager.Instance.GetElement<UI_CommonTooltip>().Open(this, rectTransform, offset, tooltipObject);
    }

    public void OnDeselect(BaseEventData eventData)
    {
        // Only the flag is cleared; nothing is called on the tooltip here.
        Showing = false;
    }
}

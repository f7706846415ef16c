using System;
using TMPro;
using UnityEngine;

/// <summary>
/// A tutorial box of several pages under one title: page i shows a copy of image i and of text i.
/// Yes (its click) turns to the next page; on the last page it closes the box and runs the given
/// action.
/// </summary>
public class UI_MessageBox_MultiImageYes : UIBase
{
    public TextMeshProUGUI titleText;
    public RectTransform content;

    private RectTransform[] images = new RectTransform[0];
    private RectTransform[] texts = new RectTransform[0];
    private int page;
    private Action onYes;

    public void Open(string title, RectTransform[] images, RectTransform[] texts, Action onYes)
    {
        titleText.text = title;
        this.images = images;
        this.texts = texts;
        this.onYes = onYes;
        ShowPage(0);
        Open();
    }

    public void Yes()
    {
        if (page + 1 < Mathf.Max(images.Length, texts.Length))
        {
            ShowPage(page + 1);
            return;
        }
        Action action = onYes;
        onYes = null;
        ShowPage(-1);
        Close();
        action?.Invoke();
    }

    /// <summary>Shows page index; -1 clears the box.</summary>
    private void ShowPage(int index)
    {
        page = index;
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            Destroy(content.GetChild(i).gameObject);
        }
        if (index < 0)
        {
            return;
        }
        foreach (RectTransform prefab in new[] { index < images.Length ? images[index] : null, index < texts.Length ? texts[index] : null })
        {
            if (prefab)
            {
                Instantiate(prefab, content);
            }
        }
    }
}

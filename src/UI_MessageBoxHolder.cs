using System;
using TMPro;
using UnityEngine;

/// <summary>
/// The message box of the UI root. OpenImageYes shows a title above copies of an image and a text
/// prefab (a tutorial page) with one button, the No button hidden; Yes (its click) closes the box,
/// drops the copies and runs the given action. OpenYesNo asks a question with both buttons, No
/// closing the box and running onNo; a question whose yes is the risky answer (isNegative) goes to
/// UI_MessageBox_YesNo_Negative. OpenEarlyAccessPopup tells that the early access ends here.
/// </summary>
public class UI_MessageBoxHolder : UIBase
{
    public TextMeshProUGUI titleText;
    public RectTransform content;
    public GameObject noButton;

    private Action onYes;
    private Action onNo;

    public void OpenImageYes(string title, RectTransform imagePrefab, RectTransform textPrefab, Action onYes = null)
    {
        titleText.text = title;
        foreach (RectTransform prefab in new[] { imagePrefab, textPrefab })
        {
            if (prefab)
            {
                Instantiate(prefab, content);
            }
        }
        this.onYes = onYes;
        noButton.SetActive(false);
        Open();
    }

    /// <summary>A title above pages of an image and a text each (a tutorial), with one button.</summary>
    public void OpenMultiImageYes(string title, RectTransform[] imagePrefabs, RectTransform[] textPrefabs)
    {
        for (int i = 0; i < imagePrefabs.Length; i++)
        {
            Instantiate(imagePrefabs[i], content);
            if (i < textPrefabs.Length)
            {
                Instantiate(textPrefabs[i], content);
            }
        }
        OpenImageYes(title, null, null, null);
    }

    public void OpenYes(string title, Action onYes)
    {
        OpenImageYes(title, null, null, onYes);
    }

    public void OpenYesNo(string title, Action onYes, Action onNo = null, bool isNegative = false)
    {
        if (isNegative)
        {
            UIManager.Instance.GetElement<UI_MessageBox_YesNo_Negative>().Open(title, onYes, onNo);
            return;
        }
        OpenImageYes(title, null, null, onYes);
        noButton.SetActive(true);
        this.onNo = onNo;
    }

    /// <summary>The one-button notice that the early access content ends here.</summary>
    public void OpenEarlyAccessPopup()
    {
        OpenYes(Loc._("EarlyAccessEnd"), null);
    }

    public void No()
    {
        Action action = onNo;
        onYes = onNo = null;
        Close();
        action?.Invoke();
    }

    public void Yes()
    {
        Action action = onYes;
        onYes = onNo = null;
        for (int i = content.childCount - 1; i >= 0; i--)
        {
            Destroy(content.GetChild(i).gameObject);
        }
        Close();
        action?.Invoke();
    }
}

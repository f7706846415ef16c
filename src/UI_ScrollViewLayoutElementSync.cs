/*
 * In each LateUpdate, sets this object's LayoutElement preferred height to the scroll content's
 * preferred height, clamped to minHeight..maxHeight. Awake caches the ScrollRect, LayoutElement
 * and content. If the LayoutElement or content is missing, a warning is logged and the update does
 * nothing.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(ScrollRect))]
public class UI_ScrollViewLayoutElementSync : MonoBehaviour
{
    [Header("Height Settings")]
    [SerializeField] private float minHeight = 0f;

    [SerializeField] private float maxHeight = 1000f;

    private ScrollRect scrollRect;
    private LayoutElement layoutElement;
    private RectTransform content;

    /// <summary>
    /// While minHeight is 0 or more, -1 never equals a clamped height, so the first update always
    /// writes.
    /// </summary>
    private float lastPreferredHeight = -1f;

    private void Awake()
    {
        scrollRect = GetComponent<ScrollRect>();
        layoutElement = GetComponent<LayoutElement>();

        if (scrollRect != null)
        {
            content = scrollRect.content;
        }

        if (layoutElement == null)
        {
            Debug.LogWarning("[UI_ScrollViewLayoutElementSync] LayoutElement가 없습니다. GameObject: " + gameObject.name);
        }

        if (content == null)
        {
            Debug.LogWarning("[UI_ScrollViewLayoutElementSync] Content를 찾을 수 없습니다. GameObject: " + gameObject.name);
        }
    }

    private void LateUpdate()
    {
        UpdateLayoutElementHeight();
    }

    private void UpdateLayoutElementHeight()
    {
        if (layoutElement == null || content == null)
            return;

        // Axis 1 is the vertical axis in LayoutUtility.
        float contentHeight = LayoutUtility.GetPreferredSize(content, 1);

        // With the default limits, content of 1400 gives 1000 and content of 250 stays 250.
        float modHeight = Mathf.Clamp(contentHeight, minHeight, maxHeight);

        // Writes only when the clamped height changes, so a steady layout gets no repeated
        // assignments.
        if (Mathf.Abs(lastPreferredHeight - modHeight) > Mathf.Epsilon)
        {
            layoutElement.preferredHeight = modHeight;
            lastPreferredHeight = modHeight;
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The UI root. GetElement finds the UI element of a type among the objects under it, active or
/// not, and remembers it while it lives. Pool holds the pooled UI pieces made from pooledPrefabs;
/// CurrentControlStack is the open panel that takes the controls (the last open one in the UI
/// tree), null when none is open. GetRootFromType gives the UI root of a type; the UI is hidden
/// (IsHidden) while the HUD root is. SetAllowPausePanelOpening keeps the pause panel shut (false)
/// during scenes that must not be paused.
/// </summary>
public class UIManager : MonoBehaviour
{
    public static UIManager Instance { get; private set; }
    public static UIObjectPool Pool { get; private set; }

    public GameObject[] pooledPrefabs;

    private readonly Dictionary<Type, Component> elements = new Dictionary<Type, Component>();

    private void Awake()
    {
        Instance = this;
        Pool = new UIObjectPool(pooledPrefabs, transform);
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
            Pool = null;
        }
    }

    public bool AllowPausePanelOpening { get; private set; } = true;

    public bool IsHidden
    {
        get
        {
            UIRoot hud = GetRootFromType(EUIObjectPoolingParent.HUD);
            return hud && !hud.IsVisible;
        }
    }

    public UIRoot GetRootFromType(EUIObjectPoolingParent type)
    {
        return Array.Find(GetComponentsInChildren<UIRoot>(true), root => root.type == type);
    }

    public void SetAllowPausePanelOpening(bool allow)
    {
        AllowPausePanelOpening = allow;
    }

    public UIBase CurrentControlStack
    {
        get
        {
            UIBase[] panels = GetComponentsInChildren<UIBase>(true);
            return Array.FindLast(panels, panel => panel.IsOpened && panel.TakesControls && panel.gameObject.activeInHierarchy);
        }
    }

    public T GetElement<T>() where T : Component
    {
        if (!elements.TryGetValue(typeof(T), out Component element) || !element)
        {
            element = GetComponentInChildren<T>(true);
            elements[typeof(T)] = element;
        }
        return (T)element;
    }
}

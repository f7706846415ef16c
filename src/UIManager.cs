using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The UI root. GetElement finds the UI element of a type among the objects under it, active or
/// not, and remembers it while it lives. Pool holds the pooled UI pieces made from pooledPrefabs;
/// CurrentControlStack is the open panel that takes the controls (the last open one in the UI
/// tree), null when none is open.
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

    public UIBase CurrentControlStack
    {
        get
        {
            UIBase[] panels = GetComponentsInChildren<UIBase>(true);
            return System.Array.FindLast(panels, panel => panel.IsOpened && panel.gameObject.activeInHierarchy);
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

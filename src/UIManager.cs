using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The UI root. GetElement finds the UI element of a type among the objects under it, active or
/// not, and remembers it while it lives.
/// </summary>
public class UIManager : MonoBehaviour
{
    public static UIManager Instance { get; private set; }

    private readonly Dictionary<Type, Component> elements = new Dictionary<Type, Component>();

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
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

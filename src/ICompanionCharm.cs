using UnityEngine;

/// <summary>
/// A charm that brings a companion unit: what the companion panel shows of it at a level (name,
/// icon, description, one parameter line), and its chaotic mode.
/// </summary>
public interface ICompanionCharm
{
    string GetCompanionName(int level);
    Sprite GetCompanionIcon(int level);
    string GetCompanionDescription(int level);
    string GetCompanionParamHeader(int level);
    string GetCompanionParamValue(int level);
    void SetChaoticMode(bool value);
}

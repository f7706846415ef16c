using UnityEngine;

/// <summary>
/// The bar under a ranged weapon's owner: the rounds in the magazine, the magazines left and,
/// while reloading, the reload's progress (reloadRatio).
/// </summary>
public class UI_ReloadBar : MonoBehaviour
{
    public float reloadRatio;

    public int MagazineCapacity { get; private set; }
    public int MagazineCount { get; private set; }
    public int AmmoInCurrentMagazine { get; private set; }
    public bool IsReloading { get; private set; }

    public void SetMagazineCapacity(int capacity)
    {
        MagazineCapacity = capacity;
    }

    public void SetMagazineCount(int count)
    {
        MagazineCount = count;
    }

    public void SetAmmoInCurrentMagazine(int ammo)
    {
        AmmoInCurrentMagazine = ammo;
    }

    public void SetReloading(bool reloading, float ratio)
    {
        IsReloading = reloading;
        reloadRatio = ratio;
    }
}

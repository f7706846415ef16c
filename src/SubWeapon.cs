/*
 * Positions a secondary weapon object around the owner of whichever main weapon it is linked to
 * through SetMainWeapon. Equip and Unequip move it under the owner or the owner's parent. Activate
 * shows it on the owner's subShoulder and Deactivate hides it again. Update keeps the stencil
 * sprite's draw order mirrored every frame.
 */
using Mirror;
using UnityEngine;


public class SubWeapon : MonoBehaviour
{
    [SerializeField] public SpriteRenderer weaponSpriteRenderer;
    [SerializeField] public SpriteRenderer weaponStencilRenderer;
    [SerializeField] public SpriteRenderer weaponAddon;
    public BoxArea weaponArea = null;
    public NewWeapon MainWeapon { get; private set; }
    public WeaponBasic MainWeaponBasic { get; private set; }

    public void SetMainWeapon(NewWeapon mainWeapon) { MainWeapon = mainWeapon; }
    public void SetMainWeapon(WeaponBasic mainWeapon) { MainWeaponBasic = mainWeapon; }

    public void Equip()
    {
        name = "SubWeapon";
        if (MainWeapon)
            transform.SetParent(MainWeapon.Owner.transform);
    }

    public void Unequip()
    {
        if (MainWeapon)
            transform.SetParent(MainWeapon.Owner.transform.parent);
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }

    public void Stuck()
    {
    }

    void Update()
    {
        // Mirrors the sort order so the stencil draws on the opposite side of zero. For example,
        // sprite order 5 gives stencil order -5.
        weaponStencilRenderer.sortingOrder = -weaponSpriteRenderer.sortingOrder;
    }

    public void Activate()
    {
        gameObject.SetActive(true);

        if (MainWeapon)
            transform.SetParent(MainWeapon.Owner.subShoulder.transform);
        // This runs after the NewWeapon branch, so if both links are set, the WeaponBasic owner's
        // shoulder wins.
        if (MainWeaponBasic)
            transform.SetParent(MainWeaponBasic.Owner.subShoulder.transform);

        // Snaps onto the shoulder's origin with no rotation after reparenting.
        this.transform.localPosition = Vector3.zero;
        this.transform.localEulerAngles = Vector3.zero;
    }

    public void Deactivate()
    {
        gameObject.SetActive(false);

        if (MainWeapon)
            transform.SetParent(MainWeapon.Owner.transform);
        if (MainWeaponBasic)
            transform.SetParent(MainWeaponBasic.transform);
    }
}

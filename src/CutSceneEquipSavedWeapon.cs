/*
 * Re-equips the player's saved starting weapon on the camera's observer object, optionally with
 * the equip effect, then continues after one frame.
 */
using System.Collections;
using UnityEngine;
using XNode;

[NodeWidth(360), CreateNodeMenu("컷씬 플레이어/컷씬 플레이어 저장된 무기 장착", 1000)]
public class CutSceneEquipSavedWeapon : CutSceneNode
{
    [Input(typeConstraint = TypeConstraint.Strict)] public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)] public CutSceneEmpty to;
    public bool showFx = false;

    public override IEnumerator DoMicroEvent()
    {
        if (GameCamera.Instance.Observer != null)
        {
            WeaponControllerSimple playerWeaponController = GameCamera.Instance.Observer.GetComponent<WeaponControllerSimple>();
            if (playerWeaponController)
            {
                // The current weapon is removed first, so when the saved id is not in the database
                // the player ends up with no weapon.
                playerWeaponController.UnequipWeapon();

                // A save without the key reads as id 0, which then goes through the same database
                // check.
                var weaponId = SaveManager.Current.GetInt("StartingWeaponID", 0);
                if (WeaponDatabase.FindWeaponById(weaponId) != null)
                {
                    playerWeaponController.GetComponent<WeaponControllerSimple>().EquipWeapon(true, weaponId, showFx);
                }
            }
        }
        yield return null;
    }

    public override CutSceneNode MoveNext()
    {
        NodePort port = GetOutputPort("to").Connection;
        if (port != null)
        {
            return port.node as CutSceneNode;
        }

        return null;
    }
}

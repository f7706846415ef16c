/*
 * Records the weapon the observed player has equipped as that player's default weapon. It runs
 * only when the observed object is the server. It resolves the current weapon's entityId through
 * WeaponDatabase, writes the id to PlayerLocalDataStorage.NetworkdefaultWeapon, and stores it in
 * SaveManager under StartingWeaponID. If the camera, observer, controller, weapon or database
 * entry is missing, the step ends early and writes nothing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using Mirror;
using UnityEngine;
using XNode;

[NodeTint( "#2213CC")]
[CreateNodeMenu("Function/장착된 무기 저장하기", 700)]
public class FunctionNode_SaveCurrentWeapon : ConversationNode {
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public ConversationEmpty from;
    [Output( connectionType = XNode.Node.ConnectionType.Multiple)] public ConversationEmpty to;
    /// <summary>
    /// When false, only SaveManager.Current is updated and SaveManager.Save is not called.
    /// </summary>
    public bool callSave;

    public override ConversationNode MoveNext() {
        ConversationNode nextNode = GetOutputPort("to").Connection.node as ConversationNode;
        return nextNode; //할 것 없다.
    }

    public override IEnumerator DoSomething() {
        yield return base.DoSomething();
        
        // 서버에서만 실행되도록 체크
        if (!GameCamera.Instance || !GameCamera.Instance.Observer || !GameCamera.Instance.Observer.isServer) {
            yield break;
        }
        
        // 선택된 무기 ID 가져오기
        GameObject observedObject = GameCamera.Instance.Observer.gameObject;
        WeaponControllerSimple weaponController = observedObject.GetComponent<WeaponControllerSimple>();
        
        if (weaponController == null || weaponController.currentWeapon == null) {
            yield break;
        }
        
        // 무기 ID로 WeaponEntity 명시적으로 찾기
        int selectedWeaponId = weaponController.currentWeapon.entityId;
        // The id is looked up again in WeaponDatabase, so a weapon with no database entry stops
        // the step before anything is written.
        WeaponEntity selectedWeaponEntity = WeaponDatabase.FindWeaponById(selectedWeaponId);
        
        if (selectedWeaponEntity == null) {
            yield break;
        }
        
        // 플레이어 데이터에 저장 (네트워크 동기화)
        PlayerLocalDataStorage data;
        // If the observed object has no PlayerLocalDataStorage, this write is skipped, but the
        // SaveManager write below still happens.
        if (observedObject.TryGetComponent(out data)) {
            data.NetworkdefaultWeapon = selectedWeaponEntity.id;
        }
        
        // 관찰 대상이 로컬 플레이어인 경우 SaveManager에도 저장
        if (observedObject.gameObject == GameCamera.Instance.Observer.gameObject) {
            SaveManager.Current.SetInt("StartingWeaponID", selectedWeaponEntity.id);
            
            if (callSave)
                SaveManager.Save();
        }
        
    }
}

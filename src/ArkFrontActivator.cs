/*
 * Keeps the objects around the ark in line with three story switches. The server reads the
 * switches on start, then again on each delayTimer tick in LateUpdate, and copies them into
 * SyncVars. Mirror runs a hook on clients when a value changes, and each hook simply reapplies
 * UpdateObject from all three flags. OnStartServer also calls UpdateObject directly, so the server
 * shows the initial state.
 */
using UnityEngine;
using Mirror;

public class ArkFrontActivator : NetworkBehaviour {
    public GameObject pitObject;
    public GameObject tempFillObject;
    public GameObject arkObject;
    public GameObject arkshrineTempDoorObject;
    public GameObject arkshrineDoorObject;
    public GameObject arkshrinePortalObject;

    [SyncVar(hook = nameof(HookDestinyValue))]
    public bool destinyValue;
    public bool NetworkdestinyValue { get => destinyValue; set { bool old = destinyValue; destinyValue = value; if (old != value) HookDestinyValue(old, value); } }
    [SyncVar(hook = nameof(HookPuzzleSwitchValue))]
    public bool puzzleSwitchValue;
    public bool NetworkpuzzleSwitchValue { get => puzzleSwitchValue; set { bool old = puzzleSwitchValue; puzzleSwitchValue = value; if (old != value) HookPuzzleSwitchValue(old, value); } }
    [SyncVar(hook = nameof(HookSwitchValue))]
    public bool fillSwitchValue;
    public bool NetworkfillSwitchValue { get => fillSwitchValue; set { bool old = fillSwitchValue; fillSwitchValue = value; if (old != value) HookSwitchValue(old, value); } }

    void HookDestinyValue(bool oldValue, bool newValue) {
        UpdateObject();
    }

    void HookPuzzleSwitchValue(bool oldValue, bool newValue) {
        UpdateObject();
    }

    void HookSwitchValue(bool oldValue, bool newValue) {
        UpdateObject();
    }

    public override void OnStartServer() {
        base.OnStartServer();
        destinyValue = SwitchManager.GetDestinySwitch("FillTheCliffClear", false);
        fillSwitchValue = SwitchManager.GetSwitch("ArkFillTheHole", false);
        puzzleSwitchValue = SwitchManager.GetSwitch("RestoreTablet_Done", false);
        UpdateObject();
    }
    
    [ServerCallback]
    void LateUpdate() {
        if(!NetworkServer.active) {
            // 서버가 아니면 실행되지 않아야 함.
            return;
        }

        // Values are reassigned on every tick, but Mirror fires the hooks only when a value
        // actually changes.
        if(delayTimer.Update(Time.deltaTime)) {
            NetworkdestinyValue = SwitchManager.GetDestinySwitch("FillTheCliffClear", false);
            NetworkfillSwitchValue = SwitchManager.GetSwitch("ArkFillTheHole", false);
            NetworkpuzzleSwitchValue = SwitchManager.GetSwitch("RestoreTablet_Done", false);
        }
    }

    Timer delayTimer = new Timer(0.25f);

    /// <summary>
    /// destinyValue overrides the other two flags. With only fillSwitchValue set, tempFillObject,
    /// arkshrineTempDoorObject and arkshrinePortalObject show. With only destinyValue set, just the
    /// door and the portal show. With all three false, only the pit and the ark show.
    /// </summary>
    public void UpdateObject() {
        if (pitObject) {
            pitObject.SetActive(!destinyValue && !fillSwitchValue);
        }
        if (tempFillObject) {
            tempFillObject.SetActive(fillSwitchValue && !destinyValue && !puzzleSwitchValue);
        }
        if (arkObject) {
            arkObject.SetActive(!fillSwitchValue && !destinyValue && !puzzleSwitchValue);
        }
        if (arkshrineTempDoorObject) {
            arkshrineTempDoorObject.SetActive(fillSwitchValue && !destinyValue && !puzzleSwitchValue);
        }
        if (arkshrineDoorObject) {
            arkshrineDoorObject.SetActive(puzzleSwitchValue || destinyValue);
        }
        if (arkshrinePortalObject) {
            arkshrinePortalObject.SetActive(fillSwitchValue || destinyValue);
        }
    }
}

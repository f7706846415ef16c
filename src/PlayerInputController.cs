using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Reads the local player's controls (Instance) and drives the camera's observer with them: the
/// move action gives the walking direction, which the avatar's PlayerLocalDataStorage carries to
/// the server, unless BlockAvatarInput holds the avatar still (cut-scenes, conversations).
/// isTestMode turns on the developers' test shortcuts. SearchTargetNearestPoint finds the enemy of
/// an avatar nearest to a point, for auto-aim.
/// </summary>
public class PlayerInputController : MonoBehaviour
{
    public static PlayerInputController Instance { get; private set; }

    public readonly InputAction moveAction = new InputAction("Move");
    public bool BlockAvatarInput;
    public bool isTestMode;

    void Awake()
    {
        Instance = this;
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    void Update()
    {
        PlayerAvatar avatar = GameCamera.Instance ? GameCamera.Instance.Observer : null;
        if (!avatar || !avatar.localDataStorage) return;
        Vector2 move = BlockAvatarInput ? Vector2.zero : moveAction.ReadValue<Vector2>();
        avatar.localDataStorage.SetInput(move, move != Vector2.zero);
    }

    /// <summary>The living unit hostile to avatar nearest to point, within range; null if none.</summary>
    public static UnitAvatar SearchTargetNearestPoint(UnitAvatar avatar, Vector2 point, float range)
    {
        long hostile = avatar.GetHostileFactionLayers();
        UnitAvatar nearest = null;
        float best = range;
        foreach (UnitAvatar unit in UnitAvatar.AllUnits)
        {
            if (!unit || unit == avatar || unit.IsDead || !CombatManager.ContainsAttackableFaction(hostile, unit.faction)) continue;
            float distance = Vector2.Distance(point, unit.transform.position);
            if (distance <= best)
            {
                best = distance;
                nearest = unit;
            }
        }
        return nearest;
    }
}

using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Reads the local player's controls (Instance) and drives the camera's observer with them: the
/// move action gives the walking direction, which the avatar's PlayerLocalDataStorage carries to
/// the server, the aim action the pointer in world units, which the avatar's aim object follows;
/// attack, sub-attack, reload and dash reach the avatar and its weapon controller, pause opens or
/// closes the pause menu (while the UI allows it), inventory the inventory (the character status
/// panel), and interact
/// uses the highlighted Interactable: the nearest usable one within interactionRange; during a
/// prop's bubble conversation interact goes on to its next line instead. Nothing
/// reaches the avatar while BlockAvatarInput holds it still (cut-scenes, conversations) or once it is dead. The quick
/// slot casts the first active charm bound to it (IActiveCasting) at the aimed point.
/// isTestMode turns on the developers' test shortcuts (the item box, which gives any item). SearchTargetNearestPoint finds the enemy of
/// an avatar nearest to a point, for auto-aim.
/// </summary>
public class PlayerInputController : MonoBehaviour
{
    public static PlayerInputController Instance { get; private set; }

    public readonly InputAction moveAction = new InputAction("Move");
    public readonly InputAction aimAction = new InputAction("Aim");
    public readonly InputAction attackAction = new InputAction("Attack");
    public readonly InputAction subAttackAction = new InputAction("SubAttack");
    public readonly InputAction reloadAction = new InputAction("Reload");
    public readonly InputAction dashAction = new InputAction("Dash");
    public readonly InputAction interactAction = new InputAction("Interact");
    public readonly InputAction pauseAction = new InputAction("Pause");
    public readonly InputAction inventoryAction = new InputAction("Inventory");
    public readonly InputAction itemBoxAction = new InputAction("ItemBox");
    public readonly InputAction quickSlotAction = new InputAction("QuickSlot");
    public bool BlockAvatarInput;
    public bool isTestMode;
    public float interactionRange = 1.5f;

    public Interactable Highlighted { get; private set; }
    readonly Collider2D[] nearby = new Collider2D[32];

    PlayerAvatar Avatar => !BlockAvatarInput && GameCamera.Instance && GameCamera.Instance.Observer && !GameCamera.Instance.Observer.IsDead ? GameCamera.Instance.Observer : null;
    Vector2 AimPoint => aimAction.ReadValue<Vector2>() != Vector2.zero ? aimAction.ReadValue<Vector2>() : Avatar.CurrentLookingPosition;
    Vector2 AimDirection => AimPoint - (Vector2)Avatar.transform.position;

    void Awake()
    {
        Instance = this;
        attackAction.started += _ => { if (Avatar) Avatar.AttackButtonDown(AimDirection); };
        attackAction.canceled += _ => { if (Avatar) Avatar.AttackButtonUp(); };
        subAttackAction.started += _ => { if (Avatar) Avatar.SubAttackButtonDown(AimDirection); };
        subAttackAction.canceled += _ => { if (Avatar) Avatar.SubAttackButtonUp(); };
        reloadAction.started += _ => { if (Avatar) Avatar.GetComponent<WeaponControllerSimple>().ReloadButtonDown(AimDirection); };
        reloadAction.canceled += _ => { if (Avatar) Avatar.GetComponent<WeaponControllerSimple>().ReloadButtonUp(); };
        dashAction.started += _ => { if (Avatar) Avatar.Dash(Avatar.transform.position + (Vector3)moveAction.ReadValue<Vector2>()); };
        quickSlotAction.started += _ => { if (Avatar) Avatar.Inventory.charms.Values.OfType<IActiveCasting>().FirstOrDefault(c => c.autoBindQuickSlotClientside)?.FireCasting(AimPoint, null); };
        interactAction.started += _ =>
        {
            if (SImpleConversationProp.CurrentConversationProp) SImpleConversationProp.CurrentConversationProp.SkipCurrentSpeechBubble();
            else if (UIManager.Instance.GetElement<UI_BossPanel>() is UI_BossPanel boss && boss.IsOpened && boss.skipGuide && boss.skipGuide.activeSelf) DungeonManager.Instance.SkipVote(NetworkPlayer.Self);
            else if (Avatar && Highlighted) Highlighted.Interactive(Avatar.gameObject);
        };
        pauseAction.started += _ => TogglePanel(UIManager.Instance.GetElement<UI_PausePanel>(), UIManager.Instance.AllowPausePanelOpening);
        inventoryAction.started += _ => TogglePanel(UIManager.Instance.GetElement<UI_CharacterStatusPanel>(), Avatar);
        itemBoxAction.started += _ => TogglePanel(UIManager.Instance.GetElement<UI_ItemBoxPanel>(), isTestMode && Avatar);
    }

    /// <summary>Closes the panel if it is open, else opens it if allowed.</summary>
    static void TogglePanel(UIBase panel, bool allowOpening)
    {
        if (panel.IsOpened) panel.Close();
        else if (allowOpening) panel.Open();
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
        Vector2 aim = aimAction.ReadValue<Vector2>();
        if (avatar.aimObject && aim != Vector2.zero) avatar.aimObject.transform.position = aim;
        Highlight(BlockAvatarInput ? null : NearestInteractable(avatar));
    }

    /// <summary>The nearest Interactable within interactionRange that avatar can use now, if any.</summary>
    Interactable NearestInteractable(PlayerAvatar avatar)
    {
        Interactable nearest = null;
        float best = float.MaxValue;
        int count = Physics2D.OverlapCircleNonAlloc(avatar.transform.position, interactionRange, nearby);
        for (int i = 0; i < count; i++)
        {
            Interactable interactable = nearby[i].GetComponent<Interactable>();
            float distance = Vector2.Distance(avatar.transform.position, nearby[i].transform.position);
            if (interactable && distance < best && interactable.IsInteractable(avatar.gameObject))
            {
                best = distance;
                nearest = interactable;
            }
        }
        return nearest;
    }

    void Highlight(Interactable interactable)
    {
        if (interactable == Highlighted) return;
        if (Highlighted) Highlighted.InteractionDisabled();
        Highlighted = interactable;
        if (Highlighted) Highlighted.InteractionHighlighted();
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

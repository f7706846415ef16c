/*
 * Shows a wings object that trails the charm's avatar while the effect is enabled, and swaps to a
 * flame variant while FROSTRELICFLAME is active. The wings are a separate scene object created in
 * Start and destroyed in OnDestroy. Each client frame eases them toward a point above the avatar,
 * and a teleport snaps them there. When the effect is off they are parked far off-screen rather
 * than destroyed.
 */
using UnityEngine;

public class Charm_IceWings : Charm_StatusInstance
{
    [Header("Ice Wings")]
    public CharacterBuff frostbiteDebuffPrefab;
    public GameObject wingsPrefab;
    public GameObject wingsPrefab_Flame;

    public float localPosition = 0.375f;

    private GameObject wingsObject;
    private Transform wingsBody;
    /// <summary>
    /// The point the wings ease toward, refreshed each frame from the avatar position.
    /// </summary>
    private Vector3 targetPos = new Vector2(0f, 0f);

    /// <summary>
    /// Starts false to match the non-flame prefab created in Start.
    /// </summary>
    private bool isFameRelic = false;

    private UnitAvatar attached;

    private WeaponControllerSimple weapon;

    private void Start()
    {
        // Spawned off-screen at x -999 until an avatar is attached.
        wingsObject = Instantiate(wingsPrefab, new Vector3(-999f, 0f), Quaternion.identity);
        if (wingsObject)
            wingsBody = wingsObject.transform.GetChild(0);
    }

    private void OnDestroy()
    {
        if (wingsObject)
        {
            Destroy(wingsObject);
            wingsObject = null;
        }
    }

    public override bool Weaved() { return true; }

    protected override void OnConnected(int instanceID)
    {
        base.OnConnected(instanceID);

        NetworkAvatar.OnSetPositionServerside += HandleTeleport;
    }

    protected override void OnDisconnected()
    {
        base.OnDisconnected();

        NetworkAvatar.OnSetPositionServerside -= HandleTeleport;
    }

    private void HandleTeleport(Vector3 position, bool teleport)
    {
        // Snaps on teleport so the wings don't glide across the map to the new position.
        if (teleport && wingsObject && attached)
            wingsObject.transform.position = targetPos = position + Vector3.up * localPosition;
    }

    protected override void Update_Client()
    {
        base.Update_Client();

        UnitAvatar NetAvatar = NetworkAvatar;

        // Treating a disabled effect as having no avatar reuses the detach path below.
        if (IsEffectEnabled == false)
            NetAvatar = null;

        // Runs only on attach or detach: a new avatar snaps the wings into place, and losing it
        // parks them off-screen.
        if (attached != NetAvatar && wingsObject)
        {
            attached = NetAvatar;

            if (attached)
            {
                weapon = attached.GetComponent<WeaponControllerSimple>();
                wingsObject.transform.position = targetPos = attached.transform.position + Vector3.up * localPosition;
            }
            else
            {
                weapon = null;
                wingsObject.transform.position = new Vector3(-999f, 0f);
            }
        }

        if (weapon)
        {
            // The wings sit 0.125 lower while the weapon shoulder is in front.
            if (weapon.shoulder.IsFront == false)
                targetPos = attached.transform.position + Vector3.up * (localPosition);
            else
                targetPos = attached.transform.position + Vector3.up * (localPosition - 0.125f);
        }

        if (wingsObject && attached)
        {
            Vector3 delta = targetPos - wingsObject.transform.position;

            // Closes 50 times the gap per second; at 60 frames per second that is about 83% of the
            // remaining distance each frame.
            wingsObject.transform.position += delta * Mathf.Min(50f * Time.deltaTime, 1f);

            // The child body follows the actor's height separately from the ground-level position.
            wingsBody.localPosition = new Vector3(0f, attached.TopdownActor.YPos);

            int isFlame = NetworkAvatar.GetCustomStatUnsafe("FROSTRELICFLAME");

            // A change in flame state replaces the wings object at the current target, so
            // wingsBody is re-read from the new object's first child.
            if (isFameRelic != (isFlame > 0))
            {
                isFameRelic = isFlame > 0;

                if (wingsObject)
                {
                    Destroy(wingsObject);
                    wingsObject = null;
                }

                if (isFameRelic)
                {
                    wingsObject = Instantiate(wingsPrefab_Flame, targetPos, Quaternion.identity);
                    if (wingsObject)
                        wingsBody = wingsObject.transform.GetChild(0);
                }
                else
                {
                    wingsObject = Instantiate(wingsPrefab, targetPos, Quaternion.identity);
                    if (wingsObject)
                        wingsBody = wingsObject.transform.GetChild(0);
                }
            }
        }
    }
}

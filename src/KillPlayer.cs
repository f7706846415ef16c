/*
 * An interactable that ends the chapter. On confirmation it sets a destiny switch and deals heavy
 * fall damage to every connected player's avatar. Start enables it only when the camera's observer
 * is the server, and use blocks it after one confirmation.
 */
using Mirror;
using UnityEngine;

public class KillPlayer : MonoBehaviour
{
    public LocalizedString messageString = new LocalizedString();
    public string clearDestinySwitch = "Chapter1Clear";

    // 사용가능여부
    private bool canUse;
    private bool use;

    private Interactable interactable;
    
    #region MonoBehaviour Callback
    private void Awake()
    {
        interactable = GetComponent<Interactable>();

        interactable.OnInteraction += GameClear;
        interactable.CheckInteractable += Interactable_CheckInteractable;
    }

    private void Start()
    {
        if (GameCamera.Instance.Observer.isServer)
        {
            canUse = true;
        }
    }

    private bool Interactable_CheckInteractable()
    {
        return canUse && !use;
    }

    private void OnDestroy()
    {
        interactable.OnInteraction -= GameClear;
    }
    #endregion

    // 오브젝트 접촉시 업적달성 및 HP 0으로 변경
    private void GameClear(GameObject actor)
    {
        // Nothing happens until the player picks yes; choosing no leaves use false, so the object
        // stays usable.
        UIManager.Instance.GetElement<UI_MessageBoxHolder>().OpenYesNo(messageString.ToString(), () =>
        {
            use = true;

            // 챕터 클리어를 설정하고
            SwitchManager.SetDestinySwitch(clearDestinySwitch, true);    // Achieve_Chapter1Clear

            // Each connection with a spawned identity gets fall-type damage through its
            // PlayerAvatar, and connections without an identity are skipped.
            foreach (var conn in NetworkServer.connections.Values)
            {
                if (conn.identity)
                {
                    var avatar = conn.identity.GetComponent<PlayerAvatar>();
                    avatar.ApplyDamage(DamageInstance.GetDamage(null, null, default, uint.MaxValue, 10000, EDamageType.Fall, EDamageFromType.None, default, 100, 0.5f));
                }
            }
        }, null , false);
    }
}

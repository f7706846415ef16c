using UnityEngine;

/// <summary>
/// The edge of a floor where the way leads on to another stage: the local player's avatar walking
/// into its collider asks once to move the party to stageName (PlayerAvatar.RequestMoveStage, which
/// checks the party).
/// </summary>
public class StageBoundary : MonoBehaviour
{
    public string stageName = "";

    private Collider2D area;
    private bool inside;

    private void Awake()
    {
        area = GetComponent<Collider2D>();
    }

    private void Update()
    {
        PlayerAvatar observer = GameCamera.Instance ? GameCamera.Instance.Observer : null;
        bool wasInside = inside;
        inside = observer && observer.isLocalPlayer && area.OverlapPoint(observer.transform.position);
        if (inside && !wasInside)
        {
            observer.RequestMoveStage(stageName);
        }
    }
}

using UnityEngine;

/// <summary>
/// The edge of a floor where the way leads on to another stage: the local player's avatar walking
/// into its collider asks to move the party to stageName (PlayerAvatar.RequestMoveStage, which
/// checks the party and repeats no faster than its request timer).
/// </summary>
public class StageBoundary : MonoBehaviour
{
    public string stageName = "";

    private Collider2D area;

    private void Awake()
    {
        area = GetComponent<Collider2D>();
    }

    private void Update()
    {
        PlayerAvatar observer = GameCamera.Instance ? GameCamera.Instance.Observer : null;
        if (observer && observer.isLocalPlayer && area.OverlapPoint(observer.transform.position))
        {
            observer.RequestMoveStage(stageName);
        }
    }
}

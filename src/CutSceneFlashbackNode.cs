/*
 * Plays a flashback through the UI flashback screen with the configured images and fade durations,
 * and holds the cut-scene until that screen closes.
 */
using System.Collections;
using UnityEngine;
using XNode;

[CreateNodeMenu("컷씬 효과/컷씬 화면 과거 회상", 1000)]
public class CutSceneFlashbackNode : CutSceneNode
{
    [Header("페이드 속도 설정")]
    [Tooltip("페이드 아웃 지속 시간 (초)")]
    public float fadeOutDuration = 1f;

    [Tooltip("페이드 인 지속 시간 (초)")]
    public float fadeInDuration = 1f;

    public GameObject[] flashbackImagePrefabs;

    [Input(typeConstraint = TypeConstraint.Strict)] public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)] public CutSceneEmpty to;

    public override IEnumerator DoMicroEvent()
    {
        // With no images the screen is never opened and the step ends at once.
        if (flashbackImagePrefabs == null || flashbackImagePrefabs.Length == 0)
        {
            yield break;
        }

        UIManager.Instance.GetElement<UI_FlashbackScreen>().Open(flashbackImagePrefabs, fadeOutDuration, fadeInDuration);

        // Polled every frame, so the step ends on the first frame the screen reports closed, plus
        // the extra frame below.
        while (UIManager.Instance.GetElement<UI_FlashbackScreen>().IsOpened)
        {
            yield return null;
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

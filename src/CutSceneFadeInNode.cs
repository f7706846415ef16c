/*
 * Asks the screen fader to fade in at fadingSpeed, then continues after one frame without checking
 * whether the fade has finished.
 */
using System.Collections;
using XNode;

[CreateNodeMenu("컷씬 효과/컷씬 화면 페이드 인", 1000)]
public class CutSceneFadeInNode : CutSceneNode
{
    /// <summary>
    /// Passed straight to ScreenFader.FadeIn; its units are defined there.
    /// </summary>
    public float fadingSpeed = 1f;

    [Input(typeConstraint = TypeConstraint.Strict)] public CutSceneEmpty from;
    [Output(connectionType = ConnectionType.Override)] public CutSceneEmpty to;

    public override IEnumerator DoMicroEvent()
    {
        ScreenFader.Instance.FadeIn(fadingSpeed);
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

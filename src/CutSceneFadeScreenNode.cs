/*
 * Starts a screen fade-out in the chosen colour, passing the auto fade-in flag, hold time, speed
 * and warm-up time to the fader, then continues after one frame without waiting for the fade.
 */
using System.Collections;
using XNode;
using UnityEngine;

[CreateNodeMenu("컷씬 효과/컷씬 화면 페이드", 1000)]
public class CutSceneFadeScreenNode : CutSceneNode
{
	public Color fadeColor = Color.white;
	public float fadingSpeed = 1f;
	public bool autoFadeIn = true;
	public float watiTime = 1f;
	public float warmUpTime = 0f;

	[Input(typeConstraint = TypeConstraint.Strict)] public CutSceneEmpty from;
	[Output(connectionType = ConnectionType.Override)] public CutSceneEmpty to;

	public override IEnumerator DoMicroEvent()
	{
		ScreenFader.Instance.FadeOut(ScreenFader.ScreenType.None, null, autoFadeIn, watiTime, fadingSpeed, warmUpTime);
		// The colour is applied right after the fade is started, within the same frame.
		ScreenFader.Instance.SetFadeColor(fadeColor, false);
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

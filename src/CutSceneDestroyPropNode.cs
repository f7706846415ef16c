/*
 * Destroys the game object behind a transform from the propToDestroy input, then passes control on
 * within the same frame since the step ends without waiting.
 */
using System.Collections;
using XNode;
using UnityEngine;

[CreateNodeMenu("컷씬 기타/컷씬 프롭 파괴(Destroy)", 1000)]
public class CutSceneDestroyPropNode : CutSceneNode
{
	[Input(typeConstraint = TypeConstraint.Strict)] public Transform propToDestroy;
	[Input(typeConstraint = TypeConstraint.Strict)] public CutSceneEmpty from;
	[Output(connectionType = ConnectionType.Override)] public CutSceneEmpty to;

	public override IEnumerator DoMicroEvent()
	{
		var propTransform = GetInputValue<Transform>("propToDestroy", null);
		if (propTransform)
		{
			// Destroy removes the whole object, children included, at the end of the current
			// frame.
			Object.Destroy(propTransform.gameObject);
		}

		yield break;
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

/*
 * Outputs a cutscene switch value from SwitchManager.GetSwitch. Outside play mode it always
 * returns false without querying. In play mode, the name and fallback each come from their
 * connected port if one exists, otherwise from the inline field.
 */
using UnityEngine;
using XNode;

[NodeTint("#DDDDDD")]
[CreateNodeMenu("Get/Get 컷씬 스위치 값", 1000)]
public class CutSceneGetSwitch : Node
{
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public string switchName = "";
    [Output] public bool switchValue = false;
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public bool fallbackValue;

    public override object GetValue(NodePort port)
    {
        if (Application.isPlaying)
        {
            string inputResourcePath = GetInputValue("switchName", switchName);
            bool inputFallbackValue = GetInputValue("fallbackValue", fallbackValue);

            // The fallback is forwarded to the switch manager rather than applied here.
            return SwitchManager.GetSwitch(inputResourcePath, inputFallbackValue);
        }

        return false;
    }
}

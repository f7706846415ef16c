/*
 * Outputs a destiny switch value. Outside play mode it returns false at once and never queries the
 * switch manager. In play mode, connected inputs override the inline name and fallback, and the
 * fallback is handed to SwitchManager.GetDestinySwitch.
 */
using UnityEngine;
using XNode;

[NodeTint("#DDDDDD")]
[CreateNodeMenu("Get/Get 컷씬 운명 스위치 값", 1000)]
public class CutSceneGetDestinySwitch : Node
{
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public string destinySwitchName = "";
    [Output] public bool switchValue = false;
    [Input(ShowBackingValue.Unconnected, ConnectionType.Override, TypeConstraint.Strict)] public bool fallbackValue;

    public override object GetValue(NodePort port)
    {
        if (Application.isPlaying)
        {
            // GetInputValue returns the connected node's value when the port is connected,
            // otherwise the inline field passed as fallback.
            string inputDestinySwitchName = GetInputValue("destinySwitchName", destinySwitchName);
            bool inputFallbackValue = GetInputValue("fallbackValue", fallbackValue);

            return SwitchManager.GetDestinySwitch(inputDestinySwitchName, inputFallbackValue);
        }

        return false;
    }
}

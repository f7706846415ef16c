/*
 * Controls long-lived FMOD event instances through a string key that every node of this type
 * shares. This lets one node start a sound while later nodes change its volume or stop it.
 * Instances are kept in a static dictionary keyed by instanceID. PlayWithVolume replaces whatever
 * instance holds the key, ChangeVolume sets or fades the volume of an existing instance, and Stop
 * stops, releases and removes it. Non-blocking fades run on a hidden runner object that survives
 * scene loads.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FMODUnity;
using FMOD.Studio;
using XNode;

[NodeWidth(350), CreateNodeMenu("컷씬 사운드/인스턴스 사운드 제어", 1000)]
public class CutSceneInstanceSoundNode : CutSceneNode
{
    public enum SoundAction
    {
        PlayWithVolume,
        ChangeVolume,
        Stop
    }

    [Node.Input(ShowBackingValue.Unconnected, typeConstraint = Node.TypeConstraint.Strict)] public CutSceneEmpty from;
    [Node.Output(ShowBackingValue.Never, ConnectionType.Override)] public CutSceneEmpty to;

    [Header("사운드 설정")]
    public EventReference soundEvent;

    [Header("동작 설정")]
    public SoundAction action = SoundAction.PlayWithVolume;

    [Header("볼륨 설정")]
    [Range(0f, 1f)]
    public float targetVolume = 1f;
    [Header("페이드 설정")]
    public bool useFade = false;
    public float fadeDuration = 2f;
    /// <summary>
    /// This is read only by ChangeVolume. When it is false, the fade runs on the runner and this
    /// step ends at once.
    /// </summary>
    public bool waitForCompletion = true;

    /// <summary>
    /// The dictionary is static, so entries outlive any single node or graph. Only Stop removes an
    /// entry; PlayWithVolume overwrites one.
    /// </summary>
    private static Dictionary<string, EventInstance> soundInstances = new Dictionary<string, EventInstance>();
    /// <summary>
    /// Nodes that are meant to act on the same sound must use the same ID.
    /// </summary>
    public string instanceID = "CampFire";

    public override IEnumerator DoMicroEvent()
    {
        switch (action)
        {
            case SoundAction.PlayWithVolume:
                yield return PlaySoundWithVolume();
                break;

            case SoundAction.ChangeVolume:
                if (waitForCompletion)
                {
                    yield return ChangeVolume();
                }
                else
                {
                    // Running the fade on the runner instead of the caller lets the graph advance
                    // while the volume keeps changing.
                    GetFadeRunner().StartCoroutine(ChangeVolume());
                }
                break;

            case SoundAction.Stop:
                StopSound();
                yield return null;
                break;
        }
    }

    private class FadeRunner : MonoBehaviour { }
    private static FadeRunner fadeRunner;

    private static FadeRunner GetFadeRunner()
    {
        // Unity's null check also recreates the runner if its GameObject was destroyed.
        if (fadeRunner == null)
        {
            GameObject runnerObject = new GameObject("CutSceneSoundFadeRunner");
            // DontDestroyOnLoad keeps background fades from being cut off by a scene load.
            UnityEngine.Object.DontDestroyOnLoad(runnerObject);
            fadeRunner = runnerObject.AddComponent<FadeRunner>();
        }
        return fadeRunner;
    }

    private IEnumerator PlaySoundWithVolume()
    {
        if (soundEvent.IsNull)
        {
            yield break;
        }

        // The previous instance under this key is stopped immediately and released before
        // replacement, so a restart never leaves two copies playing.
        if (soundInstances.ContainsKey(instanceID))
        {
            soundInstances[instanceID].stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            soundInstances[instanceID].release();
        }

        EventInstance instance = RuntimeManager.CreateInstance(soundEvent);
        soundInstances[instanceID] = instance;

        instance.setVolume(targetVolume);

        // The sound is attached to the camera tracker's target, so its position follows that
        // object.
        RuntimeManager.AttachInstanceToGameObject(instance, GameCamera.Instance.targetTracker.Target);

        instance.start();

        yield break;
    }

    private IEnumerator ChangeVolume()
    {
        if (!soundInstances.ContainsKey(instanceID))
        {
            Debug.LogWarning($"인스턴스를 찾을 수 없습니다: {instanceID}");
            yield break;
        }

        EventInstance instance = soundInstances[instanceID];

        PLAYBACK_STATE playbackState;
        instance.getPlaybackState(out playbackState);

        // An instance that has stopped, for example one that finished on its own, is not faded. A
        // warning is logged and the step returns.
        if (playbackState == PLAYBACK_STATE.STOPPED)
        {
            Debug.LogWarning($"인스턴스가 정지 상태입니다: {instanceID}");
            yield break;
        }

        // A duration of zero or less takes the instant path, which also avoids dividing by zero
        // below.
        if (useFade && fadeDuration > 0)
        {
            // The fade starts from the volume last set on the instance (the first out value), not
            // from the final mixed volume.
            instance.getVolume(out float startVolume, out float finalVolume);

            float elapsedTime = 0f;

            Debug.Log($"볼륨 페이드 시작: {startVolume} -> {targetVolume}, 지속시간: {fadeDuration}초");

            while (elapsedTime < fadeDuration)
            {
                // Time.deltaTime is scaled, so a time scale of 0 freezes the fade.
                elapsedTime += Time.deltaTime;
                // For example, with fadeDuration 2, elapsed 0.5 and volumes 1 to 0, t is 0.25 and
                // the volume becomes 0.75.
                float t = Mathf.Clamp01(elapsedTime / fadeDuration);
                float currentVolume = Mathf.Lerp(startVolume, targetVolume, t);

                instance.setVolume(currentVolume);
                Debug.Log($"볼륨 변경 중: {currentVolume} (진행률: {t:F2})");

                yield return null;
            }

            instance.setVolume(targetVolume);
            Debug.Log($"볼륨 페이드 완료: {targetVolume}");
        }
        else
        {
            instance.setVolume(targetVolume);
            Debug.Log($"즉시 볼륨 변경: {targetVolume}");
        }
    }

    private void StopSound()
    {
        if (soundInstances.ContainsKey(instanceID))
        {
            // Unlike the replacement in PlayWithVolume, this stop allows the event's fade-out.
            // Removing the entry makes later ChangeVolume calls on this key warn and return.
            soundInstances[instanceID].stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            soundInstances[instanceID].release();
            soundInstances.Remove(instanceID);
        }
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

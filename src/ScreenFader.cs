using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

/// <summary>
/// The screen fade overlay of the UI root, which also carries the build flags: SampleBuild is the
/// sample build, whose title wipes save SLOT1 each time the profiles are listed; DemoBuild is the
/// demo build, which makes no advanced cloud save and ends at the demo's last stage. A sample build's
/// session ends after SampleDemoBuildTime seconds; IsTestMode lifts the demo end and the
/// in-dungeon limits for testing.
/// FadeOut covers the screen (loadingScreenImage's alpha) in the fade colour after warmUpTime at
/// fadingSpeed (alpha per second), runs its callback when covered, and after watiTime fades back
/// in when autoFadeIn is set. SetFadeColor colours the cover, back to black after the next fade-in
/// unless resetAfterFadeIn is false; SetFadingScreen shows a loading screen over the next cover.
/// </summary>
public class ScreenFader : MonoBehaviour
{
    public static ScreenFader Instance { get; private set; }

    public bool SampleBuild;
    public float SampleDemoBuildTime = 1800f;
    public bool DemoBuild;
    public bool IsTestMode;

    /// <summary>The Steam faces of the players by Steam id, as they load.</summary>
    public readonly Dictionary<ulong, Texture2D> avatars = new Dictionary<ulong, Texture2D>();

    public enum ScreenType
    {
        None
    }

    public CanvasGroup loadingScreenImage;
    public Color FadeColor { get; private set; } = Color.black;
    public bool IsFading { get; private set; }
    bool resetColorAfterFadeIn = true;
    GameObject fadingScreenPrefab;
    GameObject fadingScreen;
    Coroutine fading;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void FadeOut(ScreenType screenType = ScreenType.None, Action onCovered = null, bool autoFadeIn = true, float watiTime = 1f, float fadingSpeed = 1f, float warmUpTime = 0f)
    {
        if (fading != null) StopCoroutine(fading);
        fading = StartCoroutine(FadeOutCoroutine(onCovered, autoFadeIn, watiTime, fadingSpeed, warmUpTime));
    }

    public void FadeIn(float fadingSpeed)
    {
        if (fading != null) StopCoroutine(fading);
        fading = StartCoroutine(FadeInCoroutine(fadingSpeed));
    }

    public void SetFadeColor(Color color, bool resetAfterFadeIn = true)
    {
        FadeColor = color;
        resetColorAfterFadeIn = resetAfterFadeIn;
    }

    public void SetFadingScreen(GameObject loadingScreenPrefab)
    {
        fadingScreenPrefab = loadingScreenPrefab;
    }

    IEnumerator FadeOutCoroutine(Action onCovered, bool autoFadeIn, float watiTime, float fadingSpeed, float warmUpTime)
    {
        IsFading = true;
        if (warmUpTime > 0f) yield return new WaitForSecondsRealtime(warmUpTime);
        if (fadingScreenPrefab) fadingScreen = Instantiate(fadingScreenPrefab, transform);
        fadingScreenPrefab = null;
        while (loadingScreenImage && loadingScreenImage.alpha < 1f)
        {
            loadingScreenImage.alpha = Mathf.MoveTowards(loadingScreenImage.alpha, 1f, fadingSpeed * Time.unscaledDeltaTime);
            yield return null;
        }
        onCovered?.Invoke();
        if (!autoFadeIn)
        {
            IsFading = false;
            fading = null;
            yield break;
        }
        yield return new WaitForSecondsRealtime(watiTime);
        yield return FadeInCoroutine(fadingSpeed);
    }

    IEnumerator FadeInCoroutine(float fadingSpeed)
    {
        IsFading = true;
        while (loadingScreenImage && loadingScreenImage.alpha > 0f)
        {
            loadingScreenImage.alpha = Mathf.MoveTowards(loadingScreenImage.alpha, 0f, fadingSpeed * Time.unscaledDeltaTime);
            yield return null;
        }
        if (fadingScreen) Destroy(fadingScreen);
        if (resetColorAfterFadeIn) FadeColor = Color.black;
        IsFading = false;
        fading = null;
    }
}

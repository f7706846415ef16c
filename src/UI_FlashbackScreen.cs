using System.Collections;
using UnityEngine;

/// <summary>
/// The flashback over the screen: Open fades the screen out over fadeOutDuration, shows a copy of
/// each image prefab in turn under content for imageTime seconds, then fades back in over
/// fadeInDuration and closes. Alpha is how much the screen is covered now.
/// </summary>
public class UI_FlashbackScreen : UIBase
{
    public Transform content;
    public float imageTime = 2f;

    public float Alpha { get; private set; }

    public void Open(GameObject[] imagePrefabs, float fadeOutDuration, float fadeInDuration)
    {
        Open();
        StartCoroutine(Play(imagePrefabs, fadeOutDuration, fadeInDuration));
    }

    IEnumerator Play(GameObject[] imagePrefabs, float fadeOutDuration, float fadeInDuration)
    {
        yield return Fade(0f, 1f, fadeOutDuration);
        foreach (GameObject prefab in imagePrefabs)
        {
            GameObject image = Instantiate(prefab, content);
            yield return new WaitForSeconds(imageTime);
            Destroy(image);
        }
        yield return Fade(1f, 0f, fadeInDuration);
        Close();
    }

    IEnumerator Fade(float from, float to, float duration)
    {
        for (float time = 0f; time < duration; time += Time.deltaTime)
        {
            Alpha = Mathf.Lerp(from, to, time / duration);
            yield return null;
        }
        Alpha = to;
    }
}

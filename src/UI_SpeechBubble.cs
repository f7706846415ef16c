using FMODUnity;
using TMPro;
using UnityEngine;

/// <summary>
/// A speech bubble over its speaker in the world UI (UIManager.Pool). Initialize gives it the
/// speaker's name, the text and the height over the speaker it follows; the text appears a few
/// letters at a time until the end of the string (IsEOS), which Skip reaches at once. With a time,
/// the bubble despawns that many seconds after the text ended; with none it stays until despawned.
/// While enabled, the despawn guide (the mark that a press goes on) shows once the text ended. The
/// speech sound plays while the letters appear.
/// </summary>
public class UI_SpeechBubble : ObjectPoolable
{
    public TextMeshProUGUI nameText;
    public TextMeshProUGUI contextText;
    public GameObject despawnGuide;
    public float lettersPerSecond = 40f;

    public Transform speaker;

    private string context = "";
    protected float height;
    private float time;
    private float shownLetters;
    private float timeAfterEOS;
    private bool despawnGuideOnEOS;
    private StudioEventEmitter speechSound;

    public bool IsSpawned => gameObject.activeSelf;
    public bool IsEOS => shownLetters >= context.Length;

    public override void OnSpawn()
    {
    }

    public override void OnDespawn()
    {
        if (speechSound)
        {
            speechSound.Stop();
        }
        speechSound = null;
        speaker = null;
    }

    /// <summary>A monologue (the reader's own thought) differs only in its art.</summary>
    public void Initialize(float height, string speakerName, string context, float time, bool isMonologue = false)
    {
        this.height = height;
        this.context = context ?? "";
        this.time = time;
        shownLetters = 0f;
        timeAfterEOS = 0f;
        despawnGuideOnEOS = false;
        nameText.text = speakerName;
        contextText.text = "";
        despawnGuide.SetActive(false);
    }

    public void SetSpeechSound(StudioEventEmitter speechSound)
    {
        this.speechSound = speechSound;
        if (speechSound && !IsEOS)
        {
            speechSound.Play();
        }
    }

    public void Skip()
    {
        shownLetters = context.Length;
    }

    public void EnableDespawnGuideOnEOS()
    {
        despawnGuideOnEOS = true;
    }

    public void DisableDespawnGuideOnEOS()
    {
        despawnGuideOnEOS = false;
    }

    private void Update()
    {
        if (!IsEOS)
        {
            shownLetters = Mathf.Min(context.Length, shownLetters + lettersPerSecond * Time.deltaTime);
            if (IsEOS && speechSound)
            {
                speechSound.Stop();
            }
        }
        contextText.text = context.Substring(0, (int)shownLetters);
        despawnGuide.SetActive(IsEOS && despawnGuideOnEOS);

        if (IsEOS && time > 0f && (timeAfterEOS += Time.deltaTime) >= time)
        {
            Despawn();
        }
    }

    private void LateUpdate()
    {
        if (speaker)
        {
            transform.position = speaker.position + Vector3.up * height;
        }
    }
}

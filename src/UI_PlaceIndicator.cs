/*
 * Shows a place name banner. Open stores the name and description; OnOpened makes both texts
 * transparent and puts the name left of its rest position; Update then steps through Enter, Loop
 * and Exit before closing the panel. Language changes while the banner holds strings rewrite both
 * texts in the new language.
 */
using TMPro;
using UnityEngine;

public class UI_PlaceIndicator : UIBase
{
    public TextMeshProUGUI placeText;
    public TextMeshProUGUI placeDescriptionText;

    [Header("Disable")]
    public Timer disableTimer = new Timer(3);

    LocalizedString placeName;
    LocalizedString placeDescription;

    /// <summary>
    /// Horizontal slide speed in local units per second; the name also starts this far left of
    /// zero.
    /// </summary>
    float moveSpeed = 8;
    float positionX;
    EMovingPhase phase = EMovingPhase.None;
    
    // MONOBEHAVIOUR FUNCTIONS
    private void OnEnable()
    {
        LocalizationManager.Instance.OnLanguageChanged += OnLanguageChanged;
    }

    private void OnDisable()
    {
        LocalizationManager.Instance.OnLanguageChanged -= OnLanguageChanged;
    }

    private void Update()
    {
        float alpha1 = placeText.color.a;
        float alpha2 = placeDescriptionText.color.a;

        switch(this.phase)
        {
            case EMovingPhase.Enter:
                // The name fades in at one alpha unit per second while sliding from -8 to 0, so
                // both finish after about a second and are clamped there.
                alpha1 += Time.deltaTime;
                if(alpha1 > 1)
                {
                    this.phase = EMovingPhase.Loop;
                    alpha1 = 1;
                }
                positionX += moveSpeed * Time.deltaTime;
                if(positionX > 0)
                {
                    positionX = 0;
                }
                break;

            case EMovingPhase.Loop:
                if (disableTimer.Update(Time.deltaTime))
                {
                    alpha2 = 1;
                    phase = EMovingPhase.Exit;
                }
                else
                {
                    // The description alpha is twice the timer's Ratio clamped to 0..1; when the
                    // timer reports done it is fully shown and Exit begins.
                    alpha2 = Mathf.Clamp01(disableTimer.Ratio * 2);
                }
                break;

            case EMovingPhase.Exit:
                // The name fades out over about a second, the description follows it, and the name
                // keeps sliding right without a clamp; reaching zero alpha closes the panel.
                alpha1 -= Time.deltaTime;
                if(alpha1 <= 0)
                {
                    alpha1 = 0;
                    Close();
                }
                alpha2 = alpha1;
                positionX += moveSpeed * Time.deltaTime;
                break;
        }

        placeText.color = new Color(1, 1, 1, alpha1);
        placeText.transform.localPosition = new Vector3(positionX, 0);
        placeDescriptionText.color = new Color(1, 1, 1, alpha2);
    }

    public override void OnOpened()
    {
        base.OnOpened();

        phase = EMovingPhase.Enter;
        placeText.color = new Color(1, 1, 1, 0);
        placeDescriptionText.color = new Color(1, 1, 1, 0);

        positionX = -moveSpeed;
        placeText.transform.localPosition = new Vector3(-moveSpeed, 0);

        placeText.text = placeName != null ? placeName.ToString() : "";
        placeDescriptionText.text = placeDescription != null ? placeDescription.ToString() : "";
    }

    public override void OnClosed()
    {
        base.OnClosed();
        // Cleared so a later language change writes empty texts instead of the old place.
        placeName = null;
        placeDescription = null;
    }

    // SCRIPT FUNCTION
    public void Open(LocalizedString name, LocalizedString description)
    {
        placeName = name;
        placeDescription = description;
        Open();
    }

    // EVENT FUNCTION
    private void OnLanguageChanged(string cultureAndLanguage)
    {
        placeText.text = placeName != null ? placeName.ToString() : "";
        placeDescriptionText.text = placeDescription != null ? placeDescription.ToString() : "";
    }

    private enum EMovingPhase
    {
        None, //hide
        Enter,
        Loop, //show
        Exit,
    }
}

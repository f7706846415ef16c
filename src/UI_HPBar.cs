using UnityEngine;

/// <summary>
/// The HUD's HP bar of the local player; a carrot heart shows on it while the carrot charm is worn.
/// </summary>
public class UI_HPBar : MonoBehaviour
{
    public GameObject carrotHeart;

    public void SetCarrotHeart(bool value)
    {
        carrotHeart.SetActive(value);
    }
}

using UnityEngine;

/// <summary>
/// The animation of a circle effect (a barrier, a seal) that plays until asked to end: once
/// EndRequest is set, the circle closes and its effect goes back to the pool.
/// </summary>
public class SpriteFxAnimation_AskardCircle : MonoBehaviour
{
    public bool EndRequest;

    private void Update()
    {
        if (EndRequest)
        {
            EndRequest = false;
            GetComponent<SpriteFx>().Despawn();
        }
    }
}

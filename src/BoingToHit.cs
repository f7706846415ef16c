using Mirror;
using UnityEngine;

/// <summary>
/// A body that squashes and springs back when something hits or pushes it: ClientBoing stretches
/// body to boingScale and Update eases it back to its own scale in boingTime; RpcBoing does it
/// on every client.
/// </summary>
public class BoingToHit : NetworkBehaviour
{
    public Transform body;
    public Vector3 boingScale = new Vector3(1.2f, 0.8f, 1f);
    public float boingTime = 0.2f;

    private float remaining;

    [ClientRpc]
    public void RpcBoing()
    {
        ClientBoing();
    }

    public void ClientBoing()
    {
        remaining = boingTime;
    }

    private void Update()
    {
        if (remaining <= 0f || !body)
        {
            return;
        }

        remaining = Mathf.Max(0f, remaining - Time.deltaTime);
        body.localScale = Vector3.Lerp(Vector3.one, boingScale, remaining / boingTime);
    }
}

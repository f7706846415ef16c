/*
 * Fades a wall sprite out while the local observer stands above it on the y axis and back in
 * otherwise, changing alpha by at most one per second.
 */
using UnityEngine;

public class ExteriorWall : AreaProp
{
    public SpriteRenderer spriteRenderer;
    private float currentAlpha = 1;

    private void Update()
    {
        float targetAlpha = 1;
        if(GameCamera.Instance.Observer && GameCamera.Instance.Observer.transform.position.y > transform.position.y)
		{
            targetAlpha = 0;
		}

        this.currentAlpha = Mathf.MoveTowards(this.currentAlpha, targetAlpha, Time.deltaTime);
        spriteRenderer.color = new Color(1, 1, 1, currentAlpha);
    }
}

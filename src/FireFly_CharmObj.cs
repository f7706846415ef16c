/*
 * A light and sprite pair that sticks to a target avatar, fading in over turnOnTimer and, after
 * Hide, fading out and destroying itself. Awake records the full light intensity and sprite alpha
 * and then zeroes both. Update scales them by the timer ratio, upward before Hide and downward
 * after it. Nothing moves or fades until SetTarget supplies a target.
 */
using UnityEngine;

public class FireFly_CharmObj : MonoBehaviour
{
    public Animator2D_Light lightAni;
    public Animator2D_SpriteRenderer spriteAni;
    public Transform body;

    public Timer turnOnTimer = new Timer(1, false, false);
    private bool isDestroy = false;

    private UnitAvatar target;
    public void SetTarget(UnitAvatar target)
    {
        this.target = target;
    }

    float savedLight;
    float savedAlpha;
    private void Awake()
    {
        savedLight = lightAni.light2D.intensity;
        lightAni.light2D.intensity = 0;

        var c = spriteAni.spriteRenderer.color;
        savedAlpha = c.a;
        c.a = 0;
        spriteAni.spriteRenderer.color = c;
    }

    private void Update()
    {
        if (target == null) return;

        transform.position = target.transform.position + Vector3.down * 0.0001f; // z 소팅을 하기 때문에 살짝 내려 주도록 한다.
        // The body follows the target's height above the ground.
        body.localPosition = new Vector3(0, target.TopdownRigidbody.YPosition);

        if (!isDestroy)
        {
            if (!turnOnTimer.Check())
            {
                turnOnTimer.AddTimer(Time.deltaTime);
            }
                
            lightAni.light2D.intensity = (turnOnTimer.Ratio * savedLight);

            var c = spriteAni.spriteRenderer.color;
            c.a = turnOnTimer.Ratio * savedAlpha;
            spriteAni.spriteRenderer.color = c;
        }
        else
        {
            if (!turnOnTimer.Check())
            {
                turnOnTimer.AddTimer(Time.deltaTime);
            }

            lightAni.light2D.intensity = (1 - turnOnTimer.Ratio) * savedLight;

            var c = spriteAni.spriteRenderer.color;
            c.a = (1 - turnOnTimer.Ratio) * savedAlpha;
            spriteAni.spriteRenderer.color = c;

            if(turnOnTimer.Check())
            {
                Destroy(gameObject);
            }
        }
    }

    public void Hide()
    {
        isDestroy = true;
        // Restarting the timer and snapshotting the current values makes the fade-out start from
        // wherever the fade-in reached, so hiding at ratio 0.5 fades from half brightness to zero.
        turnOnTimer.Ratio = 0;

        savedLight = lightAni.light2D.intensity;
        savedAlpha = spriteAni.spriteRenderer.color.a;
    }
}

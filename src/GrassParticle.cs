using System;
using System.Collections.Generic;
using UnityEngine;

// Token: 0x0200037D RID: 893
public class GrassParticle : MonoBehaviour
{
    // Token: 0x04001306 RID: 4870
    public SpriteRenderer spriteRenderer;

    // Token: 0x04001307 RID: 4871
    public Animator2D_SpriteRenderer spriteAnimator;

    // Token: 0x04001308 RID: 4872
    private bool isGround;

    // Token: 0x06001716 RID: 5910 RVA: 0x0006DB4C File Offset: 0x0006BD4C
    private void Start()
    {
        Animator2D_SpriteRenderer spriteAnimator = this.spriteAnimator;
        List<FSMTransitionMetadata> list = new List<FSMTransitionMetadata>();
        // GROUND is entered once isGround becomes true.
        list.Add(new FSMTransitionMetadata("IDLE", "GROUND", new FSMTransitionCriteria(() => this.isGround), false));
        spriteAnimator.SetTransition(list);
        // Idle playback speed comes from a delegate that returns a random value between 0.5 and 3.
        this.spriteAnimator.SetAnimationSpeed("Idle", () => UnityEngine.Random.Range(0.5f, 3f));
        // A random horizontal flip varies how each blade faces.
        this.spriteAnimator.spriteRenderer.flipX = (BratavexUtility.GetRandomSign(UnityEngine.Random.Range(0, 10000)) == 1);
    }

    // Token: 0x06001717 RID: 5911 RVA: 0x0006DBE4 File Offset: 0x0006BDE4
    private void Update()
    {
        // The particle counts as landed when its local y reaches 0 or lower; isGround latches, so
        // this runs once.
        if (!this.isGround && base.transform.localPosition.y <= 0f)
        {
            this.spriteAnimator.enabled = false;
            this.isGround = true;
        }
    }
}

/*
 * Plays the three death speeches in order, then dies truly; SkipDramaticDie stops that coroutine
 * and jumps straight to the same end state.
 */
using System.Collections;
using UnityEngine;

public class UnitAI_QBoss : UnitAI_BossBasic
{
    private Unit_QBoss qBoss;
    
    [Header("True Die")]
    private Coroutine dramaticDieCoroutine;
    public LocalizedString[] bye1Speeech = { new LocalizedString("BossSpeech_QBoss_Die1"), new LocalizedString("BossSpeech_QBoss_Die2"), new LocalizedString("BossSpeech_QBoss_Die3") };

    protected override void Awake()
    {
        base.Awake();

        qBoss = GetComponent<Unit_QBoss>();
    }

    protected override void OnDeadlyState(DamageInstance damage)
    {
        base.OnDeadlyState(damage);

        qBoss.trueDiePhase = Unit_QBoss.ETrueDiePhase.Initialized;
    }

    protected override void BeginDramaticDie()
    {
        base.BeginDramaticDie();

        // Hosted on Environment, so its lifetime is tied to the environment's object, not to this
        // component.
        dramaticDieCoroutine = Environment.StartCoroutine(DramaticDieCoroutine());
    }

    public override void SkipDramaticDie()
    {
        base.SkipDramaticDie();
        
        if (dramaticDieCoroutine != null)
        {
            Environment.StopCoroutine(dramaticDieCoroutine);
        }
        dramaticDieCoroutine = null;
                
        qBoss.trueDiePhase = Unit_QBoss.ETrueDiePhase.Completed;
        DestroyCurrentSpeechBubble();
	                                        
        DramaticDieCompleted();
        DieTruly();
    }

    IEnumerator DramaticDieCoroutine()
    {
        yield return new WaitForSeconds(1.25f);

        for (var i = 0; i < bye1Speeech.Length; i++)
        {
            CreateSpeechBubble(bye1Speeech[i].key, false, 2.5f);
            // Each speech waits 0.33 s, then polls IsSpeaking once per frame, so the next speech
            // starts only after the previous one ends.
            yield return new WaitForSeconds(0.33f);
            
            while (IsSpeaking())
            {
                yield return null;
            }   
        }

        yield return new WaitForSeconds(0.5f);

        qBoss.trueDiePhase = Unit_QBoss.ETrueDiePhase.Completed;
        // DieTruly comes 1.2 s before DramaticDieCompleted here, while the skip path calls
        // DramaticDieCompleted first.
        DieTruly();
        yield return new WaitForSeconds(1.2f);
                                                    
        DramaticDieCompleted();
        dramaticDieCoroutine = null;
    }
}

/*
 * Plays a scripted multi-line conversation from a prop, and shows a one-time greeting when the
 * observed player walks near it. Update polls the distance on a timer and spawns a greeting
 * bubble. StartConversation claims the static CurrentConversationProp slot and runs a coroutine
 * that locks input, hides the HUD and zooms the camera. It then shows each line in its own pooled
 * speech bubble and waits for that bubble to be despawned. SkipCurrentSpeechBubble is how the
 * player advances, by finishing or removing the current bubble, and CleanupConversation undoes
 * every lock the coroutine applied, including when the prop is destroyed.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Serialization;

public class SImpleConversationProp : MonoBehaviour
{
    /// <summary>
    /// Lines are shown in array order; the coroutine skips null entries, and an empty array makes
    /// StartConversation do nothing.
    /// </summary>
    public LocalizedString[] conversations = new LocalizedString[0];

    /// <summary>
    /// Passed to the camera tracker's SetZoom when a conversation begins and undone by ResetZoom
    /// during cleanup.
    /// </summary>
    [Header("Settings")] public float zoom = 4f;
    public float speechBubbleHeight = 1.5f;
    public LocalizedString speakerName = new LocalizedString();

    /// <summary>
    /// Gates the proximity check, so the distance is tested only when this timer fires rather than
    /// every frame.
    /// </summary>
    [Header("Greetings")] public Timer checkTimer = new Timer(0.5f);
    public LocalizedString greeting = new LocalizedString();
    /// <summary>
    /// The greeting appears when the observer is within this many world units; with the default 3,
    /// a player 2.5 units away gets it and one at 3.2 does not.
    /// </summary>
    public float greetingDistance = 3f;
    
    // 실행중인 코루틴 참조
    private Coroutine conversationCoroutine;
    /// <summary>
    /// The single bubble this prop owns; every path that spawns a new one first despawns this one,
    /// so at most one bubble per prop is alive.
    /// </summary>
    private UI_SpeechBubble currentSpeechBubble;
    private bool isConversationActive = false;
    /// <summary>
    /// Shared by all props: while any prop holds it, StartConversation on every other prop returns
    /// early.
    /// </summary>
    public static SImpleConversationProp CurrentConversationProp { get; private set; }
    public bool showSpeakerName;
    /// <summary>
    /// Set once and never cleared, so each prop instance greets at most once in its lifetime.
    /// </summary>
    private bool greetingShown;

    private void Update()
    {
        // Greetings are suppressed during a conversation and when no greeting key is set.
        if (checkTimer.Update(Time.deltaTime)
            && isConversationActive == false 
            && this.greeting != null
            && string.IsNullOrEmpty(this.greeting.key) == false)
        {
            var player = GameCamera.Instance.Observer;
            if (player == null) return;
            
            if (Vector3.Distance(transform.position, player.transform.position) > greetingDistance) return;
            
            if (greetingShown == false)
            {
                ShowGreetingBubble();
                greetingShown = true;
            }
        }
    }

    private void ShowGreetingBubble()
    {
        if (currentSpeechBubble != null)
        {
            // Despawn only if the bubble is still live in the pool; the reference is cleared
            // either way, so later checks see no bubble.
            if (currentSpeechBubble.IsSpawned) currentSpeechBubble.Despawn();
            currentSpeechBubble = null;
        }

        var greetingText = this.greeting.ToString();
        // A greeting that resolves to empty text shows no bubble, but the caller still sets
        // greetingShown afterwards.
        if (string.IsNullOrEmpty(greetingText)) return;
        
        currentSpeechBubble = UIManager.Pool.Spawn<UI_SpeechBubble>(transform.position);
        
        var actualSpeakerName = showSpeakerName ? speakerName.ToString() : "";
        currentSpeechBubble.Initialize(speechBubbleHeight, actualSpeakerName, greetingText, 3);
        currentSpeechBubble.speaker = this.transform;
    }

    public void StartConversation()
    {
        // Refuses to start while any prop, this one included, owns the conversation slot.
        if (CurrentConversationProp) return;
        
        if (isConversationActive) return;
        
        if (conversations == null || conversations.Length == 0) return;
        
        
        // 기존 코루틴이 실행 중이면 중단
        if (conversationCoroutine != null)
        {
            StopCoroutine(conversationCoroutine);
        }
        
        // 새로운 코루틴 시작
        CurrentConversationProp = this;
        conversationCoroutine = StartCoroutine(ConversationCoroutine());
    }

    private IEnumerator ConversationCoroutine()
    {
        // 대화 상태 활성화
        isConversationActive = true;
      
        // UI 패널 열기
        UIManager.Instance.GetElement<UI_EventLetterBox>().Open();
        UIManager.Instance.GetElement<UI_EmptyPanel>().Open();
       
        // 플레이어 입력 잠금
        PlayerInputController.Instance.BlockAvatarInput = true;

        // HUD 숨기기
        UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.HUD).MakeVisible(false);
        UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.DynamicHUD).MakeVisible(false);
        
        // 카메라 줌 및 타겟 설정
        if (GameCamera.Instance && GameCamera.Instance.targetTracker)
        {
            GameCamera.Instance.targetTracker.SetZoom(zoom, 0.5f);
            // Keeps the camera on this prop with an upward offset until ResetTempTarget is called
            // in cleanup.
            GameCamera.Instance.targetTracker.SetTempTarget(transform, Vector2.up * 1.5f, 999999f);
            GameCamera.Instance.targetTracker.TurnOffGlobalOffset();
        }
        
        // 대화 내용 순차적으로 표시
        foreach (var conversation in conversations)
        {
            if (conversation != null)
            {
                if (currentSpeechBubble != null)
                {
                    if (currentSpeechBubble.IsSpawned) currentSpeechBubble.Despawn();
                    currentSpeechBubble = null;
                }

                var conversationText = conversation.ToString();
                
                currentSpeechBubble = UIManager.Pool.Spawn<UI_SpeechBubble>(transform.position);
                var actualSpeakerName = showSpeakerName ? speakerName.ToString() : "";
                currentSpeechBubble.Initialize(speechBubbleHeight, actualSpeakerName, conversationText, 0);
                currentSpeechBubble.speaker = this.transform;
                
                currentSpeechBubble.EnableDespawnGuideOnEOS();
                
                
                // The loop ends either when the bubble despawns itself or when
                // SkipCurrentSpeechBubble nulls currentSpeechBubble; the second way is how player
                // input advances to the next line.
                while (currentSpeechBubble != null && currentSpeechBubble.IsSpawned)
                {
                    yield return null;
                }
                
                // Short gap between lines before the next bubble spawns.
                yield return new WaitForSeconds(0.3f);
            }
        }


        // Removes any bubble still held when the loop ends, such as a greeting bubble left over
        // when every line was null.
        if (currentSpeechBubble != null)
        {
            if (currentSpeechBubble.IsSpawned) currentSpeechBubble.Despawn();
            currentSpeechBubble = null;
        }

        CleanupConversation();
    }

    /// <summary>
    /// Two-step advance: a bubble still revealing its text (IsEOS false) is finished with Skip, and
    /// a second call despawns it and clears the reference, which releases the coroutine's wait
    /// loop.
    /// </summary>
    public void SkipCurrentSpeechBubble(bool despawn = false)
    {
        if (currentSpeechBubble != null && currentSpeechBubble.IsSpawned == false)
            currentSpeechBubble = null;

        if (currentSpeechBubble != null)
        {
            if (currentSpeechBubble.IsEOS == false)
            {
                currentSpeechBubble.Skip();
                return;
            }

            currentSpeechBubble.Despawn();
            currentSpeechBubble = null;
        }

        
    }
    
    /// <summary>
    /// Reverses each step of the coroutine's setup. It clears the static slot only if this prop
    /// owns it, so cleanup on one prop never frees another prop's conversation.
    /// </summary>
    private void CleanupConversation()
    {
        // HUD 다시 표시
        UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.HUD).MakeVisible(true);
        UIManager.Instance.GetRootFromType(EUIObjectPoolingParent.DynamicHUD).MakeVisible(true);
                
        // UI 패널 닫기  
        UIManager.Instance.GetElement<UI_EventLetterBox>().Close();
        UIManager.Instance.GetElement<UI_EmptyPanel>().Close();
        
        // 플레이어 입력 잠금 해제
        PlayerInputController.Instance.BlockAvatarInput = false;
        
        // 카메라 원래대로 복원
        if (GameCamera.Instance && GameCamera.Instance.targetTracker)
        {
            GameCamera.Instance.targetTracker.ResetZoom(0.3f);
            GameCamera.Instance.targetTracker.ResetTempTarget();
            GameCamera.Instance.targetTracker.TurnOnGlobalOffset();
        }
        
        // 대화 상태 비활성화
        isConversationActive = false;
        conversationCoroutine = null;
        
        if (CurrentConversationProp ==  this)
            CurrentConversationProp = null;
    }
    
    // 오브젝트 파괴시 코루틴 정리
    private void OnDestroy()
    {
        // The coroutine is stopped first so it cannot keep running after cleanup. Cleanup then
        // restores the HUD, input and camera, which would otherwise stay locked if the prop is
        // destroyed mid-conversation.
        if (conversationCoroutine != null)
        {
            StopCoroutine(conversationCoroutine);
            conversationCoroutine = null;
        }
        
        if (isConversationActive)
        {
            CleanupConversation();
        }

        if (currentSpeechBubble != null)
        {
            if (currentSpeechBubble.IsSpawned) currentSpeechBubble.Despawn();
            currentSpeechBubble = null;
        }
    }
}

/*
 * Base for pooled components: Despawn runs the subclass's OnDespawn hook first and then
 * deactivates the GameObject, so the hook still sees it active.
 */
using UnityEngine;

[DisallowMultipleComponent]
public abstract class ObjectPoolable : MonoBehaviour
{
    public int poolSize = 10;

    /// <summary>
    /// 풀 안에서 꺼내질 때 실행될 메서드입니다.
    /// </summary>
    public abstract void OnSpawn();

    /// <summary>
    /// 풀 안으로 되돌아갈 때 실행될 메서드입니다.
    /// </summary>
    public abstract void OnDespawn();

    /// <summary>
    /// 이 객체의 gameObject를 SetActive 호출하는 매서드입니다.
    /// </summary>
    /// <param name="value">객체의 활성화 여부</param>
    public virtual void GameObjectSetActive(bool value)
    {
        // Virtual so that subclasses can change what activation does.
        gameObject.SetActive(value);
    }

    public virtual void Despawn()
    {
        OnDespawn();
        gameObject.SetActive(false);
    }
}

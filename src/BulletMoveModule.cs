using UnityEngine;

/// <summary>
/// The part of a bullet prefab that moves it in its own way instead of flying straight: the
/// bullet calls Move each server frame and hits only while CanAttack; a bullet whose module does
/// not end on a hit goes on hitting each target once until its life time ends.
/// </summary>
public abstract class BulletMoveModule : MonoBehaviour
{
    public Bullet Bullet => GetComponent<Bullet>();

    public virtual bool CanAttack => true;
    public virtual bool EndsOnHit => true;

    public abstract void Move(float elapsed);

    public void SetDestroyTime(float time)
    {
        Bullet.lifeTime = time;
    }
}

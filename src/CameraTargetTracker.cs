using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves the game camera after its target: the observer (GameCamera.Observer), or a temporary
/// target (with an offset, for a time), or a locked position. It adds the global offset when
/// turned on and the offsets of the running shakes, eases the zoom (orthographic size) toward the
/// set value, and keeps the view inside the boundary restriction (an area the scene sets) until
/// it is reset.
/// </summary>
public class CameraTargetTracker : MonoBehaviour
{
    public float followSpeed = 8f;
    public float defaultZoom = 5.625f;
    public Vector2 globalOffset = new Vector2(0f, 0.5f);
    public Collider2D boundaryRestriction;

    readonly List<ShakeCamera> shakes = new List<ShakeCamera>();
    Transform tempTarget;
    Vector2 tempTargetOffset;
    float tempTargetTime;
    bool positionLocked;
    Vector3 lockedPosition;
    bool useGlobalOffset;
    float boundaryResetTime = -1f;
    float zoom;
    float zoomFrom;
    float zoomTarget;
    float zoomTime;
    float zoomDuration;

    /// <summary>What the camera follows now: the temporary target, else the observer.</summary>
    public Transform Target
    {
        get
        {
            if (tempTarget) return tempTarget;
            GameCamera cam = GameCamera.Instance;
            return cam && cam.Observer ? cam.Observer.transform : null;
        }
    }

    public float Zoom => zoom;

    void Awake()
    {
        zoom = zoomFrom = zoomTarget = defaultZoom;
    }

    /// <summary>Without a duration an Impact lasts 0.2 s and a Continous shake until it is deactivated.</summary>
    public ShakeCamera CreateCameraShaking(Vector3 position, EShakeCameraType type, Vector2 amplitude, float duration = -1f, float power = 1f)
    {
        if (duration <= 0f && type == EShakeCameraType.Impact) duration = 0.2f;
        ShakeCamera shake = new ShakeCamera(position, type, amplitude, duration, power);
        shakes.Add(shake);
        return shake;
    }

    public void LockPosition(Vector3 position)
    {
        positionLocked = true;
        lockedPosition = position;
    }

    public void UnlockPosition()
    {
        positionLocked = false;
    }

    public void SetTempTarget(Transform target, Vector2 offset = default, float time = float.MaxValue, bool immediately = true)
    {
        tempTarget = target;
        tempTargetOffset = offset;
        tempTargetTime = time;
        if (immediately && target) MoveTo((Vector2)target.position + offset);
    }

    public void ResetTempTarget()
    {
        tempTarget = null;
        tempTargetOffset = Vector2.zero;
    }

    /// <summary>Lifts the boundary restriction, after the given delay in seconds.</summary>
    public void ResetBoundaryRestriction(float delay)
    {
        boundaryResetTime = Mathf.Max(delay, 0f);
    }

    public void SetZoom(float value, float duration)
    {
        zoomFrom = zoom;
        zoomTarget = value;
        zoomTime = 0f;
        zoomDuration = duration;
    }

    public void ResetZoom(float duration)
    {
        SetZoom(defaultZoom, duration);
    }

    public void TurnOnGlobalOffset()
    {
        useGlobalOffset = true;
    }

    public void TurnOffGlobalOffset()
    {
        useGlobalOffset = false;
    }

    void LateUpdate()
    {
        float dt = Time.unscaledDeltaTime;
        if (tempTarget && (tempTargetTime -= dt) <= 0f) ResetTempTarget();
        if (boundaryResetTime >= 0f && (boundaryResetTime -= dt) < 0f) boundaryRestriction = null;

        zoomTime += dt;
        zoom = zoomDuration > 0f ? Mathf.Lerp(zoomFrom, zoomTarget, zoomTime / zoomDuration) : zoomTarget;

        Vector2 goal = transform.position;
        if (positionLocked) goal = lockedPosition;
        else if (Target) goal = (Vector2)Target.position + (tempTarget ? tempTargetOffset : Vector2.zero);
        if (useGlobalOffset) goal += globalOffset;
        MoveTo(Vector2.Lerp(transform.position, goal, Mathf.Clamp01(followSpeed * dt)));

        Vector2 shakeOffset = Vector2.zero;
        foreach (ShakeCamera shake in shakes) shakeOffset += shake.Update(dt);
        shakes.RemoveAll(shake => !shake.IsActive);
        transform.position += (Vector3)shakeOffset;
    }

    void MoveTo(Vector2 position)
    {
        if (boundaryRestriction)
        {
            Bounds area = boundaryRestriction.bounds;
            position = new Vector2(Mathf.Clamp(position.x, area.min.x, area.max.x), Mathf.Clamp(position.y, area.min.y, area.max.y));
        }
        transform.position = new Vector3(position.x, position.y, transform.position.z);
    }
}

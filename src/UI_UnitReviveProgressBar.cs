using UnityEngine;

/// <summary>
/// The pooled bar over a player reviving another (UIManager.Pool): it follows the doctor and
/// fills over the revive time; the doctor's StopRevive despawns it.
/// </summary>
public class UI_UnitReviveProgressBar : ObjectPoolable
{
    public bool IsSpawned { get; private set; }
    public PlayerAvatar Target { get; private set; }
    public PlayerAvatar Doctor { get; private set; }
    public float Progress { get; private set; }
    float reviveTime;

    public void SetInitialize(PlayerAvatar target, PlayerAvatar doctor, float time)
    {
        Target = target;
        Doctor = doctor;
        reviveTime = time;
        Progress = 0f;
    }

    public override void OnSpawn()
    {
        IsSpawned = true;
    }

    public override void OnDespawn()
    {
        IsSpawned = false;
    }

    void Update()
    {
        if (Doctor) transform.position = Doctor.transform.position;
        Progress = reviveTime > 0f ? Mathf.Clamp01(Progress + Time.deltaTime / reviveTime) : 1f;
    }
}

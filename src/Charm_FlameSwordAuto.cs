/*
 * On clients, moves the charm object along with its avatar. On update, restores one flame sword to
 * the FLAMESWORD combo at a per-level interval. Restoration only progresses while sword mode is
 * enabled and the swords are not full.
 */
using static Loc;
using Mirror;
using UnityEngine;

public class Charm_FlameSwordAuto : Charm_StatusInstance
{
    public override Loc.KeywordValue[] BuildKeywords(UnitAvatar avatar, int level, int virtualLevelOffset,
        bool showAllLevel, bool ignoreAvatarStatus)
    {
        string value;
        if (!showAllLevel)
        {
            value = restoreFlameSwordTimeByLevel.SafeRandomAccess(LevelToIdx(level)).ToString("#.#");
        }
        else
        {
            var minValue = restoreFlameSwordTimeByLevel.SafeRandomAccess(0);
            var maxValue = restoreFlameSwordTimeByLevel.SafeRandomAccess(maxLevel);
            value = minValue.ToString("#.#") + "→" + maxValue.ToString("#.#");
        }

        return new[]
        {
            new Loc.KeywordValue("TIME", value, Charm_Basic.GetPositiveColor(virtualLevelOffset))
        };
    }

    #region Buff

    /// <summary>
    /// Snaps to a point 0.125 units above the avatar when more than 10 units away (a squared
    /// distance of 100). Otherwise it moves 20 × the gap per second, which at 60 fps closes about a
    /// third of the gap each frame.
    /// </summary>
    private void LateUpdate()
    {
        if (isClient)
        {
            // Follow
            if (NetworkAvatar)
            {
                var idealPos = NetworkAvatar.transform.position + new Vector3(0f, 0.125f);
                var diff = idealPos - this.transform.position;
                if (diff.sqrMagnitude > 100f)
                {
                    this.transform.position = idealPos;
                }
                else
                {
                    this.transform.position += (diff * 20f) * Time.deltaTime;
                }
            }
            else
            {
                // Without an avatar, the object is parked far off-screen.
                this.transform.position = new Vector3(-3000f, 0f);
            }
        }
    }

    /// <summary>
    /// The timer is not reset when progress pauses, so partial progress carries over to the next
    /// restore.
    /// </summary>
    private float restoreTimer = 0f;
    protected override void OnUpdate()
    {
        base.OnUpdate();
        
        if (NetworkAvatar && !NetworkAvatar.IsDead)
        {
            if (NetworkAvatar.Inventory)
            {
                var combo = this.NetworkAvatar.Inventory.FindComboEffect("FLAMESWORD");
                if (combo is ComboEffect_FlameSword flameSword)
                {
                    if (flameSword.isFlameSwordEnabled && !flameSword.IsMax())
                    {
                        restoreTimer += Time.deltaTime;
                        // At level index 2, one sword returns every 5 seconds.
                        if (restoreTimer >= restoreFlameSwordTimeByLevel.SafeRandomAccess(CurrentLevelToIdx()))
                        {
                            restoreTimer = 0.0f;
                            flameSword.AddSword(1);        
                        }            
                    }    
                }
                
            }
        }
    }


    #endregion

    /// <summary>
    /// Seconds per restored sword for each level index.
    /// </summary>
    public float[] restoreFlameSwordTimeByLevel = new[] { 7f, 6f, 5f, 4f, 3f };
}

/*
 * Adds burst fire to the raycast gun; with it disabled, the gun fires as the raycast gun does. With
 * it enabled, a trigger pull only starts a tick countdown, and FixedUpdate
 * fires one bullet whenever the countdown is a multiple of the bullet delay, stopping once it
 * drops below zero. For each bullet, the server rolls colliders back, raycasts and restores them,
 * then recoil, sound and particles are applied.
 */
using FishNet.Component.ColliderRollback;
using FishNet.Managing.Timing;
using FishNet.Object;
using System;
using UnityEngine;

public class WEAPON_GunAlternateModesScript : WEAPON_BasicGun
{
    public BurstFire burstFireSettings;

    public override void onEquip()
    {
        base.onEquip();

        if (burstFireSettings.enabled)
        {
            // A value of -1 means no burst is running, and FixedUpdate ignores negative values.
            burstFireSettings.CurrentBurstFireTickCount = -1;

            if ((currentAmmo % burstFireSettings.burstLength) != 0)
            {
                burstFireSettings.CurrentBurstFireTickCount = ((currentAmmo % burstFireSettings.burstLength) - 1) *
                    burstFireSettings.burstDelayBetweenBullets;
            }
        }
    }


    public override void FireGun()
    {
        if (!burstFireSettings.enabled) { base.FireGun(); return; }
        if (attackDelayTicks > 0) return;
        attackDelayTicks = wv_attackSpeed;

        // For example, a length of 3 with a delay of 4 starts at 8, so bullets fire on counts
        // 8, 4 and 0.
        burstFireSettings.CurrentBurstFireTickCount = burstFireSettings.burstDelayBetweenBullets * (burstFireSettings.burstLength - 1);
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        if(burstFireSettings.enabled)
        {
            if (burstFireSettings.CurrentBurstFireTickCount < 0) return;

            if ((burstFireSettings.CurrentBurstFireTickCount % burstFireSettings.burstDelayBetweenBullets) == 0)
            {
                fireTheBullet();
            }

            burstFireSettings.CurrentBurstFireTickCount--;
        }
    }

    void fireTheBullet()
    {
        if(base.IsServerInitialized)
        {
            // Rewinds colliders to the shooter's tick for the raycast; the Return call below must
            // follow to restore them.
            RollbackManager.Rollback(source.CurrentPreciseTick, RollbackPhysicsType.Physics, base.IsOwner);
        }
        FireBulletRaycast(false);
        if (base.IsServerInitialized)
        {
            RollbackManager.Return();
        }

        spreadLerp += new Vector2(-wv_spread.y, source.GetSpreadRand() * wv_spread.x);

        SFX_MainAudioSource.playSound(SFX_FireClip, SFX_FireVolume);

        if (PAS_onFire != null) PAS_onFire.Play();
    }
}

[Serializable]
public class AltMode
{
    public bool enabled = false;
}

[Serializable]
public class BurstFire : AltMode
{
    public int burstLength;
    public int burstDelayBetweenBullets;

    /// <summary>
    /// Ticks remaining in the current burst, or negative when no burst is running.
    /// </summary>
    public int CurrentBurstFireTickCount = -1;
}

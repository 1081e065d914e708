/*
 * Spawns physical projectiles for a gun. A shot needs ammo and an expired per-tick cooldown. The
 * client with authority spawns its own projectile at once, and the server tells the other
 * observers to spawn theirs. FixedUpdate counts the cooldown down and eases spread toward a recoil
 * target that shrinks every tick.
 */
using UnityEngine;

using FishNet.Connection;
using FishNet.Object;
using FishNet.Object.Prediction;
using FishNet.Managing.Collections;
using FishNet.Transporting;
using FishNet.Serializing;

using VisualScripting = Unity.VisualScripting;
using FishNet.Managing.Timing;

public class WEAPON_BasicProjectileWeapon : SERVER_WeaponScript
{
    [VisualScripting.Serialize]
    [Header("Projectile Weapon Settings")]
    public GameObject projectilePrefab;
    public float projectileMuzzleVelocity;
    public AudioClip SFX_FireClip; public float SFX_FireVolume = 0.5f;

    /// <summary>
    /// Recoil target: each shot pushes it away, and FixedUpdate pulls it back toward zero.
    /// </summary>
    [Unity.Collections.ReadOnly] public Vector2 spreadLerp;

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        attackDelayTicks--;

        // The target is scaled by wv_recoilControl each tick, so factors below 1 make it fade.
        // Spread then closes 2% of the remaining gap per tick; for example, a gap of 1.0 becomes
        // 0.98.
        spreadLerp *= wv_recoilControl;
        spread += 0.02f * (spreadLerp - spread);
    }

    protected override void FireMain()
    {
        // Semi-auto shots fire only on the press, and full-auto shots only through HeldMain, so
        // each shot takes exactly one of the two paths.
        if (wv_isFullAuto) return;

        FireGun();
    }

    protected override void HeldMain()
    {
        if (wv_isFullAuto) FireGun();
    }


    protected virtual void FireGun()
    {
        if (currentAmmo <= 0) return;

        if (attackDelayTicks > 0) return;
        // FixedUpdate lowers this by one per tick, so wv_attackSpeed is the number of ticks
        // between shots.
        attackDelayTicks = wv_attackSpeed;

        if (base.HasAuthority)
        {
            PROJ_BasicProjectile thisProj = Instantiate(projectilePrefab, tracerPos.position, transform.rotation).GetComponent<PROJ_BasicProjectile>();
            thisProj.source = source.escr;

            thisProj.PreStart((Quaternion.Euler(source.GetTotalRotation()) * Vector3.forward).normalized * source.weapon().GetComponent<WEAPON_BasicProjectileWeapon>().projectileMuzzleVelocity);
                    
            SFX_MainAudioSource.playSound(SFX_FireClip, SFX_FireVolume);

            spreadLerp += new Vector2(-wv_spread.y, source.GetSpreadRand() * wv_spread.x);
        }
        if(base.IsServerInitialized)
        {
            // The owner is excluded from this call because it already spawned its own projectile
            // above.
            FireGunRPC(source.CurrentRollbackTick, (Quaternion.Euler(source.GetTotalRotation()) * Vector3.forward).normalized * projectileMuzzleVelocity);
        }
        

        currentAmmo--;
    }

    [ObserversRpc(ExcludeOwner = true)]
    protected virtual void FireGunRPC(PreciseTick pt, Vector3 velocity)
    {
        PROJ_BasicProjectile thisProj = Instantiate(projectilePrefab, tracerPos.position, transform.rotation).GetComponent<PROJ_BasicProjectile>();
        thisProj.source = source.escr;
        thisProj.PreStart(velocity);

        SFX_MainAudioSource.playSound(SFX_FireClip, SFX_FireVolume);

        spreadLerp += new Vector2(-wv_spread.y, source.GetSpreadRand() * wv_spread.x);

        // Catch-up time for the projectile, capped by the server setting; for example, 0.3 s
        // elapsed with a 0.2 cap gives 0.2.
        thisProj.missingTimeSeconds = Mathf.Min((float)base.TimeManager.TimePassed(pt, false), SERVER_settingsScript.Instance.sv_maxClientLatency.Value);
    }
}

/*
 * Fires bulletCount raycasts per trigger pull. On the server, colliders are rolled back once for
 * all pellets and restored afterwards. Cooldown, recoil, sound and the particle effect apply once
 * per shot, not once per pellet.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using FishNet.Connection;
using FishNet.Component.ColliderRollback;
using FishNet.Object;
using FishNet.Object.Prediction;
using FishNet.Managing.Collections;
using FishNet.Transporting;
using FishNet.Serializing;

using VisualScripting = Unity.VisualScripting;

public class WEAPON_ShotgunScript : WEAPON_BasicGun
{
    [VisualScripting.Serialize]
    [Header("Shotgun Script")]
    public int bulletCount;

    public override void FireGun()
    {
        if (attackDelayTicks > 0) return;
        attackDelayTicks = wv_attackSpeed;

        if(base.IsServerInitialized)
        {
            RollbackManager.Rollback(source.CurrentRollbackTick, RollbackPhysicsType.Physics, base.IsOwner);
        }
        for (int i = 0; i < bulletCount; i++)
        {
            // Every pellet passes true except the last one, which passes false.
            bool isDuplicate = i != bulletCount - 1;

            FireBulletRaycast(isDuplicate);
        }
        if (base.IsServerInitialized)
        {
            RollbackManager.Return();
        }

        spreadLerp += new Vector2(-wv_spread.y, source.GetSpreadRand() * wv_spread.x);

        SFX_MainAudioSource.playSound(SFX_FireClip, SFX_FireVolume);

        if (PAS_onFire != null) PAS_onFire.Play();
    }
}

/*
 * Runs one explosion: Start scales and detaches its particles and calls Explode, then each
 * FixedUpdate grows the object until its progress passes 1 and it is destroyed. Explode plays the
 * effects and looks at every Player-tagged object. Any player whose centre or feet lie within the
 * radius gets knockback from simulateExplosion. When the local player script is
 * server-initialized, the server applies damage; otherwise the explosion is cached on the player
 * under the current tick. simulateExplosion is static and takes all of its inputs as arguments,
 * the same ones stored in a cacheExplosion.
 */
using System.Collections.Generic;
using System.Linq;
using FishNet.Managing.Timing;
using UnityEngine;
using UnityEngine.Serialization;

public class SERVER_ExplosionScript : MonoBehaviour
{
    public SERVER_EntityScript source;
    public List<ParticleSystem> explosionParticles = new List<ParticleSystem>();
    public AudioClip explosionSound;
    public AudioSource explosionAudioSource;
    public float explosionSoundVolume = 0.5f;
    [FormerlySerializedAs("explosionSize")] public float wv_explosionSize = 0.5f;
    public float wv_explosionParticleSize = 0.5f;
    public Transform explosiveCollider;
    [FormerlySerializedAs("explosionLength")] public float wv_explosionLength;
    [FormerlySerializedAs("explosionWidthMultiplier")] public float wv_explosionWidthMultiplier;
    [FormerlySerializedAs("damage")] public float wv_damage;
    [FormerlySerializedAs("selfDamage")] public float wv_selfDamage;
    [FormerlySerializedAs("explosionKnockback")] public float wv_explosionKnockback;
    public float wv_selfExplosionKnockback;

    /// <summary>
    /// Only z is used, as growth progress from 0 toward 1; it is set to 0 in Explode, which runs in
    /// Start before any FixedUpdate.
    /// </summary>
    public Vector3 sizeLerpXZ;

    private void Start()
    {
        foreach (var ps in explosionParticles)
        {
            var main = ps.main;
            main.scalingMode = ParticleSystemScalingMode.Local;
            ps.transform.localScale *= wv_explosionParticleSize;
            // Detaching the particles keeps them alive after this object is destroyed and stops
            // the growing scale from affecting them.
            ps.transform.parent = null;
        }
        Explode();
    }

    private void FixedUpdate()
    {
        // The check runs before the increment, so the object survives one step with progress above
        // 1 before it is destroyed.
        if (sizeLerpXZ.z > 1)
        {
            Destroy(gameObject);
        }

        if (sizeLerpXZ.z < 0) return;

        // For example, a length of 0.5 with a fixed step of 0.02 adds 0.04 per step, so growth
        // takes 25 steps; the size is then progress times the width multiplier.
        sizeLerpXZ.z += Time.fixedDeltaTime / wv_explosionLength;
        float newSize = sizeLerpXZ.z * wv_explosionWidthMultiplier;
        gameObject.transform.localScale = new Vector3(newSize, newSize, newSize);
    }
    
    protected virtual void Explode() {
        Debug.Log("exploding @ " + transform.position + " at time " + CLIENT_ClientManager.Instance.pls.CurrentPreciseTick.Tick);
        foreach (var ps in explosionParticles)
        {
            ps.Play();
        }
        sizeLerpXZ = new Vector3(0, 1f, 0);
        explosionAudioSource.PlayOneShot(explosionSound, explosionSoundVolume * CLIENT_ClientSettingsScript.Instance.floatSettings["globalVolume"]);
        
        foreach (GameObject b in GameObject.FindGameObjectsWithTag("Player").ToList()) {
            PLAYER_PlayerScript plr = b.GetComponent<PLAYER_PlayerScript>();
            // The feet point is the position lowered by the player's y scale, so the body is
            // tested at both its centre and its feet.
            Vector3 plrAdjuster = new Vector3(0, plr.transform.localScale.y, 0);
            Vector3 feetPosition = plr.transform.position - plrAdjuster;
            if (Vector3.Distance(plr.transform.position, transform.position) < wv_explosionSize || Vector3.Distance(feetPosition, transform.position) < wv_explosionSize) {
                bool isSource = source.pls.recursivelyCheckIfTargetIsSource(plr.transform);
                simulateExplosion(0, transform.position, plr, source, source.IsServerInitialized, wv_selfExplosionKnockback, wv_explosionKnockback, isSource);
                if (CLIENT_ClientManager.Instance.pls.IsServerInitialized) {
                    plr.escr.S_Damage(isSource ? wv_selfDamage : wv_damage, source);
                }
                else {
                    uint ctick = CLIENT_ClientManager.Instance.pls.CurrentPreciseTick.Tick;
                    Debug.LogWarning("ctick: " + ctick + " Seen Tick: " + CLIENT_ClientManager.Instance.pls.currentTick);
                    // One list per tick lets several explosions that land in the same tick all be
                    // cached.
                    if (!plr.explosionCache.ContainsKey(ctick)) {
                        plr.explosionCache.Add(ctick, new List<PLAYER_PlayerScript.cacheExplosion>());
                    }
                    plr.explosionCache[ctick].Add(new PLAYER_PlayerScript.cacheExplosion(0, transform.position, plr, source, false, wv_selfExplosionKnockback, wv_explosionKnockback, isSource));
                }
            }
        }
    }

    public static void simulateExplosion(int type, Vector3 projectilePosition, PLAYER_PlayerScript target, SERVER_EntityScript source, bool doDamage, float selfKnockback, float knockback, bool isSource) {
        if (type == 0) {
            Vector3 direction = target.transform.position - projectilePosition;
            // While the target is grounded it is lifted 0.1 units at a time, at most 10 times, so
            // at most one unit, to clear the ground before knockback.
            for (int i = 0; target.isGrounded() && i < 10; i++) {
                print("ig , resim: " + i);
                target.transform.position = new Vector3(target.transform.position.x, target.transform.position.y + 0.1f, target.transform.position.z);
            }
            // For example, an existing explosive speed of 10 gives a carried speed of 11; the old
            // velocity is halved and then gains the knockback plus 11 along the direction away
            // from the blast.
            float carriedSpeed = target.explosiveVelocity.magnitude * 1.1f;
            target.explosiveVelocity *= 0.5f;
            target.explosiveVelocity += direction.normalized * ((isSource ? selfKnockback : knockback) + carriedSpeed);
            // Normal movement velocity is cut to 30%, so the explosive push dominates.
            target.velocity *= 0.3f;
        }
    }
}

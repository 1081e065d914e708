/*
 * Holds an entity's health as a server-written SyncVar and handles damage, healing,
 * invulnerability frames, respawning and the health bar. The server calls S_Damage. When a
 * player-linked entity reaches zero, it records the kill and death with the game manager, restores
 * full health, and teleports the entity to a random free-for-all respawn point. It also reloads
 * ammo and grants 60 frames of invulnerability. setIFrames copies invulnerability frames to
 * observers, and every instance uses them to colour its bar. The owning client listens for health
 * changes and passes the lost fraction to the player script.
 */
using FishNet;
using FishNet.CodeGenerating;
using FishNet.Managing;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Object.Synchronizing.Internal;
using FishNet.Serializing;
using FishNet.Transporting;
using Unity.Collections;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.UI;

public class SERVER_EntityScript : NetworkBehaviour
{
    public string entityName;
    public float maxHealth = 100f;
    [SerializeField] float i_health;
    public readonly SyncVar<float> health = new SyncVar<float>();
    /// <summary>
    /// Counts down by one every FixedUpdate on every instance, so it keeps going below zero; only a
    /// value above zero blocks damage.
    /// </summary>
    public int S_iframes = 0;
    /// <summary>
    /// Reset to zero by each S_Damage call and lowered each server step; a dummy starts healing
    /// after more than 200 steps without damage.
    /// </summary>
    int S_combatTimer = 0;

    [Serialize]
    [Header("objectRefs")]
    public Slider healthBar;
    public Image healthBarFill;
    public Slider healthBarFollow;
    public float healthBarSliderFollowSpeed = 1f;
    [ReadOnly] public float sliderCache;
    [ReadOnly] public Vector3 lerp3_sliderCache;

    [ReadOnly] public PLAYER_PlayerScript pls;
    [ReadOnly] public SERVER_EntityScript killCredit;

    public ParticleSystem headshotParticleSystem;

    public void SetHealth(float value) {
        health.Value = value;
    }

    public void setIFrames(int newValue) {
        S_iframes = newValue;
        // The server's own copy is set first, so damage checks see it at once; the RPC updates
        // observers for the bar colour.
        recieveIFrames_RPC(newValue);
    }

    [ObserversRpc]
    public void recieveIFrames_RPC(int newValue) {
        S_iframes = newValue;
    }

    public override void OnStartServer()
    {
        health.Value = maxHealth;
    }

    public override void OnStartClient()
    {
        if (IsOwner) {
            health.OnChange += sendDamage;
        }
    }

    public virtual void S_Damage(float damage, SERVER_EntityScript source)
    {
        S_combatTimer = 0;
        if (S_iframes <= 0) {
            if (source != this) {
                // Self-inflicted damage, such as falling out of the map, leaves the earlier
                // attacker as kill credit, so a later death still credits them.
                killCredit = source; //note: projectilescript needs to exclude non entityscript
            }
            SetHealth(health.Value - damage);
            if (health.Value <= 0) {
                SetHealth(0f);
                if (pls != null) {
                    if (killCredit != null) {
                        SERVER_GameManagementScript.Instance.S_addKill(killCredit.pls.OwnerId);
                    }
                    SERVER_GameManagementScript.Instance.S_addDeath(pls.OwnerId);
                    SetHealth(maxHealth);
                    S_combatTimer = 0;
                    // Respawn points are lifted one unit on the y axis before teleporting.
                    S_Teleport(SERVER_MapScript.Instance.respawns_FFA[Random.Range(0, SERVER_MapScript.Instance.respawns_FFA.Count)].position + new Vector3(0, 1f, 0));
                    pls.forcedAmmoReload();
                    pls.forcedAmmoReload_RPC();
                    setIFrames(60);
                    killCredit = null;
                }
                if (entityName == "dummy") {
                    // Dummies are not reset here; FixedUpdate heals 1% per step while frames
                    // remain, so 100 steps restore full health.
                    setIFrames(100);
                }
            }
        }
    }

    public virtual void S_Teleport(Vector3 destination) {
        pls.S_teleportQueue = destination;
        transform.position = destination;
        pls.S_isTeleporting = true;
    }

    public void S_SpawnHeadshotParticles() {
        if (headshotParticleSystem != null)
            headshotParticleSystem.Play();
    }
    public void S_Heal(float heal) {
        SetHealth(Mathf.Clamp(health.Value + heal, 0, maxHealth));
    }

    public virtual void FixedUpdate() {
        S_iframes--;
        if (IsServerInitialized) {
            S_combatTimer--;
            if (entityName == "dummy") {
                if (S_iframes > 0)
                    S_Heal(maxHealth * 0.01f);
                if (S_combatTimer < -200)
                    S_Heal(maxHealth * 0.01f);
            }
            // Below y = -10 this deals 10 damage every server step, credited as self-damage.
            if (transform.position.y < -10)
                S_Damage(10f, this);
        }
    }

    public void LateUpdate() {
        i_health = health.Value;
        float lerpTargetValue = health.Value / maxHealth;
        // Only a health drop restarts the follow bar: x is progress, y the old fraction, z the new
        // one. A rise moves the main bar only.
        if (lerpTargetValue < healthBar.value) {
            lerp3_sliderCache = new Vector3(0, healthBar.value, lerpTargetValue);
        }
        // With a follow speed of 1 the trailing bar takes one second to catch up; Mathf.Lerp
        // clamps progress, so it then rests on the target.
        lerp3_sliderCache.x += Time.deltaTime * healthBarSliderFollowSpeed;
        healthBarFollow.value = Mathf.Lerp(lerp3_sliderCache.y, lerp3_sliderCache.z, lerp3_sliderCache.x);
        healthBar.value = lerpTargetValue;
        if (healthBarFill != null) {
            if (S_iframes > 0) {
                healthBarFill.color = Color.cyan;
            }
            else {
                healthBarFill.color = Color.red;
            }
        }
    }


    public void sendDamage(float prev, float next, bool asServer) {
        // Passes the change as a fraction of max health, for example 100 to 75 with a max of 100
        // gives 0.25; a heal gives a negative value.
        pls.TakeDamage((prev - next) / maxHealth);
    }
}

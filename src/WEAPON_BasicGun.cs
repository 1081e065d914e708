/*
 * Hitscan gun: the primary button fires once per press, or on every held call when wv_isFullAuto
 * is set, and attackDelayTicks spaces the shots. Each shot casts a ray from the player's camera,
 * with colliders rolled back to the shooter's tick on the server, and passes the hit distance to
 * the damage script. Only the server applies damage, and it sends each tracer to the other
 * observers by RPC. A recoil offset decays every fixed tick.
 */
using FishNet.Component.ColliderRollback;
using FishNet.Object;
using FishNet.Serializing;
using FishNet.Transporting;
using Unity.Collections;
using UnityEngine;

public class WEAPON_BasicGun : SERVER_WeaponScript
{
    [Unity.VisualScripting.Serialize][Header("Basic Gun Script")]
    public GameObject bullet;

    public float SFX_FireVolume = 0.5f;
    public AudioClip SFX_FireClip;

    public int wv_maxRange = 50;

    public WEAPON_DamageScript damageSource;

    [ReadOnly]
    public Vector2 spreadLerp;
    public ParticleSystem PAS_onFire;

    protected override void Start()
    {
        base.Start();
    }
    /// <summary>
    /// spreadLerp shrinks by wv_recoilControl each tick, and spread closes 2% of its gap to it:
    /// with 0.9, a kick of (-1, 0) becomes (-0.9, 0) and spread moves by -0.018.
    /// </summary>
    public override void FixedUpdate() //SERVER ONLY --- TICKRATE
    {
        base.FixedUpdate();
        attackDelayTicks--;
        spreadLerp *= wv_recoilControl;
        spread += (0.02f * (spreadLerp - spread));
    }
    public override void OnStartClient()
    {
        base.OnStartClient();
    }

    #region MB1
    protected override void FireMain()
    {
        if (wv_isFullAuto == false)
        {
            FireGun();
        }
    }
    protected override void HeldMain()
    {
        if (wv_isFullAuto == true)
        {
            FireGun();
        }
    }
    #endregion

    /// <summary>
    /// With wv_attackSpeed 5, the next shot passes after five FixedUpdate calls. Return must follow
    /// the raycast so that later physics sees the present scene.
    /// </summary>
    public virtual void FireGun()
    {
        if (attackDelayTicks > 0)
        { return; }
        attackDelayTicks = wv_attackSpeed;

        if (IsServerInitialized) {
            //Rollback the scene to where the player is.       
            base.RollbackManager.Rollback(source.CurrentRollbackTick, RollbackPhysicsType.Physics, IsOwner);
        }

        FireBulletRaycast(); //main bullet source

        if (IsServerInitialized) {
            //Return the scene back to it's present state.
            base.RollbackManager.Return();
        }

        // The kick tilts pitch by -wv_spread.y and yaw by a GetSpreadRand factor of wv_spread.x.
        spreadLerp += new Vector2(-wv_spread.y, source.GetSpreadRand() * wv_spread.x);

        //Local (client)
        SFX_MainAudioSource.playSound(SFX_FireClip, SFX_FireVolume);

        if (PAS_onFire != null) { PAS_onFire.Play(); }
    }
    /// <summary>
    /// When inaccuracy is above 0, each axis gains (r - 0.5) * inaccuracy degrees, where r comes
    /// from GetSpreadRand; r 0.75 with inaccuracy 4 adds 1 degree. With isDuplicate set, the shot
    /// uses no ammo and observers skip its sound and particles.
    /// </summary>
    public virtual void FireBulletRaycast(bool isDuplicate = false)
    {
        if (currentAmmo <= 0) { return; }

        GameObject bulletIns = Instantiate(bullet);
        CLIENT_PRJ_Bullet tracerScriptSource = bulletIns.GetComponent<CLIENT_PRJ_Bullet>();

        //Create the quaternion out of the rotation
        Quaternion camAngle = Quaternion.Euler(source.GetTotalRotation() + (inaccuracy > 0f ? new Vector3((source.GetSpreadRand() - 0.5f) * inaccuracy, (source.GetSpreadRand() - 0.5f) * inaccuracy) : Vector3.zero));
        //retrieve the direction
        Vector3 shotDirection = camAngle * Vector3.forward;
        //create our rayCast
        Ray ray = new Ray(source._camera.position, shotDirection);

        Vector3 rayHit;
        Collider hitCollider;
        SERVER_EntityScript hitEntity = PerformSingleRaycast(ray, out rayHit, out hitCollider);

        #region Backwards Checking
        // With no entity hit, the ray is cast again with back faces enabled, from one unit behind
        // tracerPos toward the first end point. The global flag is reset afterwards so that other
        // queries are unaffected.
        if (hitEntity == null) {
            Physics.queriesHitBackfaces = true;

            Vector3 tracerDirection = Quaternion.LookRotation(rayHit - tracerPos.position, Vector3.up) * Vector3.forward;
            ray = new Ray(tracerPos.position - tracerDirection, tracerDirection);

            hitEntity = PerformSingleRaycast(ray, out rayHit, out hitCollider);
            Physics.queriesHitBackfaces = false;
        }
        #endregion

        //DAMAGE--------------------------------------------------------------
        damageSource.distanceToTarget = Vector3.Distance(tracerPos.position, rayHit);

        // damage() reads the distanceToTarget set just above, measured from tracerPos rather than
        // the camera.
        if (hitEntity != null) { ProcessHit(hitEntity, hitCollider, rayHit); }
        //--------------------------------------------------------------------
        if (IsServerInitialized) { //HITSCAN -- SYNC ALL CLIENTS
            syncBullet_RPC(rayHit, isDuplicate);
        }

        //visual tracer
        tracerScriptSource.UpdatePositions(tracerPos.position, rayHit);

        if (!isDuplicate) { currentAmmo--; }
    }
    private SERVER_EntityScript PerformSingleRaycast(Ray ray, out Vector3 hitPosition, out Collider hitCollider) {
        return SingleRaycastOneTarget(ray, out hitPosition, out hitCollider);
    }

    /// <summary>
    /// Performs a raycast to hit a single target, ignoring the source object.
    /// </summary>
    private SERVER_EntityScript SingleRaycastOneTarget(Ray ray, out Vector3 hitPosition, out Collider hitCollider) {
        Transform sourceT = source.transform;
        // If nothing is hit, the end point is wv_maxRange along the ray from the camera.
        hitPosition = source._camera.position + (ray.direction * wv_maxRange);

        // Perform a raycast and get all hits sorted by distance
        RaycastHit[] hits = Physics.RaycastAll(ray, wv_maxRange, CLIENT_ClientManager.Instance.universalMask, QueryTriggerInteraction.Collide);
        // RaycastAll returns hits in no set order, so they are sorted nearest first.
        System.Array.Sort(hits, (x, y) => x.distance.CompareTo(y.distance));

        foreach (RaycastHit h in hits) {
            if (source.recursivelyCheckIfTargetIsSource(h.transform)) { continue; } //Skip the source's own colliders
            hitPosition = h.point;
            hitCollider = h.collider;

            //Check for invalid hit conditions
            if (!IsHitValid(hitCollider, sourceT)) {
                // A collider without an entity ends the search; hitPosition keeps its point, so
                // the tracer stops there.
                break; //Stop if the hit is invalid
            }

            // Get the SERVER_EntityScript and break out of the loop when a valid hit is found
            return hitCollider.transform.parent.GetComponent<SERVER_EntityScript>();
        }

        //If no hit was valid, return default
        hitCollider = null;
        return null;
    }

    /// <summary>
    /// A collider named HB_head takes headshot damage. Damage is applied only on the server, while
    /// headshot particles and the owner's hit marker run wherever the shot is simulated.
    /// </summary>
    private void ProcessHit(SERVER_EntityScript targetEntity, Collider hitCollider, Vector3 hitPosition) {
        if (hitCollider.transform.name == "HB_head") {
            if (IsServerInitialized) { targetEntity.S_Damage(damageSource.damage(true), source.escr); }
            targetEntity.S_SpawnHeadshotParticles(); //visual headshot indicator mechanism
        } else if (IsServerInitialized) {
            targetEntity.S_Damage(damageSource.damage(false), source.escr);
        }
        onHitImmediate(hitPosition); //Hitmarker mechanism
    }

    private bool IsHitValid(Collider hitCollider, Transform sourceTransform) {
        //Check for null parent or self-hit
        return hitCollider.transform.parent != null &&
               hitCollider.transform.parent != sourceTransform &&
               hitCollider.transform.parent.GetComponent<SERVER_EntityScript>() != null;
    }
    [ObserversRpc(ExcludeOwner = true)]
    public virtual void syncBullet_RPC(Vector3 hitPos, bool isDupe = false) {
        // A host is both server and observer, so it returns here too.
        if (IsServerInitialized || IsOwner) { return; }
        GameObject bulletIns = Instantiate(bullet);
        CLIENT_PRJ_Bullet tracerScriptSource = bulletIns.GetComponent<CLIENT_PRJ_Bullet>();
        tracerScriptSource.UpdatePositions(tracerPos.position, hitPos);
        // Observers add only the vertical kick; the horizontal part is zero here.
        spreadLerp += new Vector2(-wv_spread.y, 0f);

        if (!isDupe) {
            SFX_MainAudioSource.playSound(SFX_FireClip, SFX_FireVolume);

            if (PAS_onFire != null) { PAS_onFire.Play(); }
        }
    }
}

/*
 * Moves a projectile by fixed steps, with gravity bending its path and a sphere cast finding what
 * it is about to hit. FixedUpdate calls Move once per physics step: it counts down the lifetime,
 * casts ahead, moves by one sixtieth of the velocity, turns the model along the velocity, then
 * adds gravity. Start casts once backward, so a target right at the spawn point is still hit.
 * PreStart sets the velocity that these casts use, and subclasses react to hits by overriding
 * OnCollide.
 */
using FishNet.Managing.Timing;
using FishNet.Object;
using FishNet.Transporting;
using Unity.Collections;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Events;

public class PROJ_BasicProjectile : MonoBehaviour
{
    public SERVER_EntityScript source;
    /// <summary>
    /// Move lowers this once per call, so the projectile is destroyed after 3600 Move calls.
    /// </summary>
    private int life = 3600;

    [Serialize]
    [Header("Collisions")]
    public bool collisionsEnabled = true;
    public LayerMask collisionMask;
    
    public float colliderWidth = 0.5f;
    public float gravityScale = 1f;

    [ReadOnly] public Vector3 currentVelocity;
    
    [HideInInspector] public PreciseTick _startTick;
    [HideInInspector] public float missingTimeSeconds;

    protected int moveTicksPassed = 0;

    private int currentStep;
    private int stepWhenExplosionOccured;
    private float _passedTime;

    protected virtual void Start() {
        checkAhead(true);
    }

    public void Move() {
        life--;
        if (life <= 0) Destroy(gameObject);
        currentStep++;
        checkAhead();
        // The cast in checkAhead is exactly this step's length, velocity magnitude divided by 60,
        // so it covers the distance about to be travelled.
        transform.position += currentVelocity / 60f;
        transform.rotation = Quaternion.LookRotation(currentVelocity) * Quaternion.Euler(90, 0, 0);
        currentVelocity += 0.01f * gravityScale * Vector3.down;
        moveTicksPassed++;
    }

    public void PreStart(Vector3 velocity) {
        currentVelocity = velocity;
    }

    protected virtual void OnCollide(Vector3 pos) {
    }

    public void checkAhead(bool reverse = false) {
        // The reverse cast starts 1.5 units behind and spans 1.6 units, so it covers from 1.5
        // behind to 0.1 ahead.
        RaycastHit[] hits = Physics.SphereCastAll(transform.position + (reverse ? currentVelocity.normalized * -1.5f : Vector3.zero), colliderWidth, currentVelocity.normalized, reverse ? 1.6f : (currentVelocity.magnitude / 60), collisionMask);            
        foreach (RaycastHit hit in hits) {
            // Each hit not owned by the source calls OnCollide with the projectile's own position,
            // not the hit point, so several hits give several calls.
            if (!source.pls.recursivelyCheckIfTargetIsSource(hit.transform))
                OnCollide(transform.position);
        }
    }

    void FixedUpdate() {
        Move();
    }
}

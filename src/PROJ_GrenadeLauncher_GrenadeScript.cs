/*
 * Grenade projectile that spawns an explosion credited to the same source at its first collision
 * and then destroys itself. It ignores physics contact with the source player's head and body
 * colliders and spins a child model every frame.
 */
using UnityEngine;

public class PROJ_GrenadeLauncher_GrenadeScript : PROJ_BasicProjectile
{
    public Transform child;
    public SERVER_ExplosionScript explosionObj;
    bool expended = false;

    protected override void Start()
    {
        base.Start();
        Physics.IgnoreCollision(source.pls.headCollider, GetComponent<Collider>());
        Physics.IgnoreCollision(source.pls.bodyCollider, GetComponent<Collider>());
        Debug.Log("grenade");
    }
    
    /// <summary>
    /// Walks up the parent chain and returns true if the target or any ancestor is the source's
    /// transform; it returns false once it passes the root.
    /// </summary>
    public bool recursivelyCheckIfTargetIsSource(Transform target) {
        if (target == null)
            return false;

        if (target == source.transform)
            return true;
            
        return recursivelyCheckIfTargetIsSource(target.parent);
    }

    protected override void OnCollide(Vector3 pos)
    {
        base.OnCollide(pos);
        // One sweep can report several hits, and Destroy takes effect later, so this flag ensures
        // only one explosion.
        if (expended) return;
        expended = true;
        SERVER_ExplosionScript explosion = Instantiate(explosionObj, pos, Quaternion.identity);
        explosion.source = source;
        Destroy(this.gameObject);
    }

    public void LateUpdate() {
        child.Rotate(0f, 800f * Time.deltaTime, 0f);
    }
}

/*
 * Gives a weapon's damage for one hit: the fixed head value for a headshot, otherwise the fixed
 * body value. Subclasses can override damage and use distanceToTarget or source.
 */
using UnityEngine;
using FishNet.Object;

public class WEAPON_DamageScript : MonoBehaviour
{
    protected SERVER_WeaponScript source;

    [HideInInspector] public float distanceToTarget;

    public float baseDamageBody = 10;
    public float baseDamageHead = 15;

    protected virtual void Awake()
    {
        source = GetComponent<SERVER_WeaponScript>();
    }

    public virtual float damage(bool isHeadshot)
    {
        if (isHeadshot) return baseDamageHead; else return baseDamageBody;
    }
}

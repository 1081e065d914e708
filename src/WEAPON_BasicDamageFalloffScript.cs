/*
 * Scales damage with distance. The hit distance is divided by the gun's wv_maxRange, the curve
 * read at that fraction gives body damage, and the head value is derived from it before the base
 * class picks one.
 */
using FishNet.Object.Synchronizing;
using FishNet.Object;
using UnityEngine;

public class WEAPON_BasicDamageFalloffScript : WEAPON_DamageScript
{
    [SerializeField][Header("Basic Damage Falloff Script")]
    public AnimationCurve damageCurveOverDistance = AnimationCurve.Linear(0, 1, 1, 1);        //https://docs.unity3d.com/ScriptReference/AnimationCurve.EvaluateDefinitionSpace.html
    public float headshotDamageMultiplier = 1.5f;

    private WEAPON_BasicGun source_asGun;
    protected override void Awake()
    {
        base.Awake();
        source_asGun = source as WEAPON_BasicGun;
    }
    public override float damage(bool isHeadshot)
    {
        print(distanceToTarget/source_asGun.wv_maxRange);
        // 25 of a 50 range reads the curve at 0.5; the default flat curve gives body 1 and head
        // 1.5.
        baseDamageBody = damageCurveOverDistance.Evaluate(distanceToTarget/source_asGun.wv_maxRange);
        baseDamageHead = baseDamageBody*headshotDamageMultiplier;

        return base.damage(isHeadshot);
    }
}

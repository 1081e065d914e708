/*
 * Picks an inaccuracy value from the player's movement state. Explosive knockback is checked
 * first, then airborne, moving and standing still. getVisualInaccuracy returns the same value
 * unless a subclass overrides it.
 */
using UnityEngine;

using VisualScripting = Unity.VisualScripting;

public class WEAPON_InaccuracyScript : MonoBehaviour
{
    [HideInInspector] public PLAYER_PlayerScript source;

    [VisualScripting.Serialize]
    [Header("Basic Inaccuracy")]
    public float STILL_INACCURACY = 0.5f;
    public float MOVING_INACCURACY = 1.5f;
    public float AIRBORN_INACCURACY = 5;
    /// <summary>
    /// A negative value means there is no separate rocket-jump value, so the airborne value is
    /// used.
    /// </summary>
    public float ROCKET_JUMP_INACCURACY = -1;

    public virtual float getInaccuracy()
    {
        // With no player assigned, the airborne value is returned.
        if (source == null) return AIRBORN_INACCURACY;

        Vector3 velocity = source.velocity; Vector3 velocityEx = source.explosiveVelocity;
        // Walking and knockback speeds are added together; for example, 1.5 plus 0.6 exceeds 2 and
        // counts as moving.
        bool MOVING = velocity.magnitude + velocityEx.magnitude > 2;
        bool AIR = !source.isGrounded();

        if (source.explosiveVelocity.magnitude > 0.1f)
        {
            if (ROCKET_JUMP_INACCURACY >= 0) return ROCKET_JUMP_INACCURACY;
            return AIRBORN_INACCURACY;
        }
        else if (MOVING && AIR) return AIRBORN_INACCURACY;
        else if (MOVING) return MOVING_INACCURACY;
        else if (AIR) return AIRBORN_INACCURACY;
        else return STILL_INACCURACY;
    }


    public virtual float getVisualInaccuracy()
    {
        return getInaccuracy();
    }
}

/*
 * Server-side, slides the dummy back and forth between pos1 and pos2 on every physics tick.
 */
using UnityEngine;
using FishNet.Object;

public class SERVER_TargetDummyScript : SERVER_EntityScript
{
    public Vector3 pos1;
    public Vector3 pos2;
    float time = 0;
    public float speed;
    
    public override void FixedUpdate()
    {
        base.FixedUpdate();
        //update position
        if (IsServerInitialized)
        {
            if (speed != 0)
            {
                time += speed;
                if (time > 1)
                {
                    // Wrapping to -1 lets Mathf.Abs run from 1 back to 0, so the dummy ping-pongs
                    // between the two points. With speed 0.5, time runs 0.5, 1, -1, -0.5, 0.
                    time = -1;
                }

                transform.position = Vector3.Lerp(pos1, pos2,Mathf.Abs(time));
            }
        }
    }
}

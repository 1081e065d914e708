/*
 * Client-side bullet tracer drawn as a two-point line, which destroys its GameObject once life
 * seconds of frame time have passed.
 */
using UnityEngine;

public class CLIENT_PRJ_Bullet:CLIENT_ProjectileScript{
    public LineRenderer lr;
    [Unity.Collections.ReadOnly]public Vector3 spos;
    [Unity.Collections.ReadOnly]public Vector3 epos;
    public float life=0.5f;
    public void UpdatePositions(Vector3 s,Vector3 e){
        lr.SetPositions(new Vector3[]{s,e});
    }
    public void Update(){
        life-=Time.deltaTime;
        if(life<=0){
            Destroy(gameObject);
        }
    }
}

/*
 * Base class for client projectiles; its Start and Update bodies are empty.
 */
using UnityEngine;

public class CLIENT_ProjectileScript:MonoBehaviour{
    void Start(){
        
    }
    void Update()
    {
        
    }
}

/*
 * Tracks the colliders currently touching this object, adding each on enter and removing it on
 * exit. It tracks trigger overlaps when isTrigger is set and physical contacts otherwise.
 */
using System.Collections.Generic;
using UnityEngine;

public class CLIENT_ColliderHelpScript : MonoBehaviour{
    public List<Collider> colliders=new();
    public bool isTrigger=false;
    void OnTriggerEnter(Collider other){if(isTrigger){colliders.Add(other);}}
    void OnTriggerExit(Collider other){if(isTrigger){colliders.Remove(other);}}
    void OnCollisionEnter(Collision other){if(!isTrigger){colliders.Add(other.collider);}}
    void OnCollisionExit(Collision other){if(!isTrigger){colliders.Remove(other.collider);}}
}

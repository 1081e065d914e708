/*
 * Network behaviour whose OnStartServer override has an empty body.
 */
using UnityEngine;
using FishNet.Object;

public class DEV_ServerCameraScript:NetworkBehaviour{
    public override void OnStartServer()
    {
    }
}

/*
 * Exposes the network manager object as a static Instance, so networkButtonScript can fetch the
 * transports on it.
 */
using FishNet.Managing;
using FishNet.Transporting.Multipass;
using FishNet.Transporting.Tugboat;
using FishNet.Transporting.UTP;
using UnityEngine;

public class NETWORK_networkManagerScript:MonoBehaviour{
    public static NETWORK_networkManagerScript Instance;
    void Awake()
    {
        Instance=this;
    }
}

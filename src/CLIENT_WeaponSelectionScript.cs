/*
 * Weapon pick button: a host applies the change directly, and a pure client sends it by RPC. The
 * server check comes first because a host is also an initialized client.
 */
using UnityEngine;

public class CLIENT_WeaponSelectionScript : MonoBehaviour
{
    public int slot;
    public int ID;
    public void whenClicked(){
        if(SERVER_GameManagementScript.Instance.IsServerInitialized){
            CLIENT_ClientManager.Instance.pls.setWeapon(slot,ID);
        }
        else if(SERVER_GameManagementScript.Instance.IsClientInitialized){
            CLIENT_ClientManager.Instance.pls.setWeapon_RPC(slot,ID);
        }
    }
}

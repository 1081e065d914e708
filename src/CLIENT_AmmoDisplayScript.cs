/*
 * Each frame, after other updates, copies the local player's current weapon onto the HUD: the ammo
 * type sprite, a current/max count, and a dial turned by reload progress. If there is no player or
 * no weapon, the HUD keeps its last values.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CLIENT_AmmoDisplayScript:MonoBehaviour
{
    public static CLIENT_AmmoDisplayScript Instance;
    [SerializeField]
    TextMeshProUGUI text;
    [SerializeField]
    Image image;
    void Awake(){Instance=this;}
    void LateUpdate(){
        PLAYER_PlayerScript currentPlayer=CLIENT_ClientManager.Instance.pls;
        if(currentPlayer==null){return;}
        if(currentPlayer.weapon()==null){return;}
        updateWeaponInformation(currentPlayer.weapon().ammoType);
        updateText(currentPlayer.weapon().currentAmmo,currentPlayer.weapon().wv_magazineSize);
        // The rotation is the fraction reloadDelayTicks/wv_reloadSpeed of a full turn, so 15 of 30
        // gives 180 degrees. The float cast keeps integer division from rounding every partial
        // value down to zero.
        image.rectTransform.localRotation=Quaternion.Euler(new Vector3(0,0,360*((float)currentPlayer.weapon().reloadDelayTicks/currentPlayer.weapon().wv_reloadSpeed)));
    }
    public void updateWeaponInformation(Sprite newAmmoTypeSprite){
        image.sprite=newAmmoTypeSprite;
    }
    public void updateText(int current,int max){
        text.text=current+"/"+max;
    }
}

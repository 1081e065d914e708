/*
 * Moves four crosshair parts (up, down, right, left) away from the centre in proportion to the
 * local player's weapon inaccuracy, every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class CLIENT_DynamicCrosshairScript:MonoBehaviour{
    public List<RectTransform> crosshairParts=new List<RectTransform>();
    public float sizeMult=6;
    void Update(){
        PLAYER_PlayerScript currentPlayer=CLIENT_ClientManager.Instance.pls;
        if(currentPlayer==null){return;}
        if(currentPlayer.weapon()==null){return;}
        // Inaccuracy 0.5 with sizeMult 6 gives 3. Inaccuracy 0.2 gives 1.2, which the clamp raises
        // to 2, and the offset never passes 100.
        float calculatedSize=(currentPlayer.weapon().inaccuracy*sizeMult);
        calculatedSize=Mathf.Clamp(calculatedSize,2,100);
        crosshairParts[0].anchoredPosition=new Vector2(0,calculatedSize);
        crosshairParts[1].anchoredPosition=new Vector2(0,-calculatedSize);
        crosshairParts[2].anchoredPosition=new Vector2(calculatedSize,0);
        crosshairParts[3].anchoredPosition=new Vector2(-calculatedSize,0);
    }
}

/*
 * Holds client-wide state as a static singleton: the local player read by HUD scripts, the chosen
 * player name and the settings component. During the PLAY state, Escape toggles the settings menu.
 * Opening or closing the menu swaps cursor locking, and either loads stored settings into the
 * menu's widgets or saves the widgets' values out.
 */
using System.Collections.Generic;
using FishNet.Object;
using FishNet.Connection;
using UnityEngine;
using TMPro;
using Unity.VisualScripting;
using Unity.Collections;
using UnityEngine.UI;

public class CLIENT_ClientManager:MonoBehaviour
{
    [Unity.VisualScripting.Serialize][Header("Gameplay Req. Fields")][ReadOnly]public PLAYER_PlayerScript pls;
    public static CLIENT_ClientManager Instance;
    public static CLIENT_ClientSettingsScript Settings;
    public LayerMask universalMask;
    public Image currentDamageIndicatorImage;
    [ReadOnly]public bool settingsMenuOpen=false;
    public GameObject settingsMenu;
    [ReadOnly]public string playerName="guest";
    public List<SERVER_WeaponScript> gunsList=new();
    void Awake()
    {
        Instance=this;
        // GetComponent means the CLIENT_ClientSettingsScript must sit on this same GameObject, and
        // SetSettingsMenuOpenState relies on it.
        Settings=GetComponent<CLIENT_ClientSettingsScript>();
    }
    public void Update(){
        // No input is handled until the game management singleton exists.
        if(SERVER_GameManagementScript.Instance==null){return;}
        if(SERVER_GameManagementScript.Instance.currentGameState.Value==SERVER_GameManagementScript.GameState.PLAY){
            if(Input.GetKeyDown(KeyCode.Escape)){
                SetSettingsMenuOpenState(!settingsMenuOpen);
            }
            // Holding the left mouse button relocks the cursor only while the menu is closed, so
            // clicks inside the open menu leave it free.
            if((!settingsMenuOpen)&&Input.GetMouseButton(0)){
                Cursor.lockState=CursorLockMode.Locked;
            }
        }
    }
    /// <summary>
    /// Calling with no argument closes the menu. Closing saves the widget values to PlayerPrefs
    /// before hiding the menu.
    /// </summary>
    public void SetSettingsMenuOpenState(bool state=false){
        settingsMenuOpen=state;
        if(settingsMenuOpen){
            Cursor.lockState=CursorLockMode.None;
            settingsMenu.SetActive(true);
            Settings.LoadSettings();
        }
        else{
            Cursor.lockState=CursorLockMode.Locked;
            Settings.SaveSettings();
            settingsMenu.SetActive(false);
        }
    }
}

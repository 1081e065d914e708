/*
 * Base weapon for a FishNet player: it binds to the owning player, turns mouse button states into
 * fire, held and reload actions, and counts the equip and reload delays down once per fixed tick.
 * OnStartClient finds the player, fills the magazine and registers the weapon in slot 0 or 1, and
 * Start takes the player's Animator, which every animation call then drives. Subclasses fill in
 * the empty Fire, Held and hit hooks. Reload animations are replayed on other clients through an
 * observers RPC.
 */
using FishNet.Connection;
using FishNet.Object;
using Unity.Collections;
using UnityEngine;
using UnityEngine.Serialization;

public class SERVER_WeaponScript : NetworkBehaviour
{
    //------------------------------------------------------------------
    [HideInInspector] public bool m1d = false, m2d = false, m3d = false;
    [HideInInspector] public PLAYER_PlayerScript source;

    [HideInInspector] public CLIENT_AudioSourcePool SFX_MainAudioSource;

    public AudioClip SFX_GenericHitSound;

    /// <summary>
    /// Finds the child named SFX_AudioSource on the owning player and does nothing while source is
    /// unset; both OnStartClient and Start call it.
    /// </summary>
    public void getAudioSourcePool() {
        if (source != null) {
            SFX_MainAudioSource = source.transform.Find("SFX_AudioSource").GetComponent<CLIENT_AudioSourcePool>();
        }
    }

    //------------------------------------------------------------------
    public readonly FishNet.Object.Synchronizing.SyncVar<int> slot = new();

    [Unity.VisualScripting.Serialize][Header("Animations")]
    Animator anim;
    public string equipAnim = "Generic", fireAnim = "Generic", reloadAnim = "Generic";
    public int wv_equipSpeed = 60, wv_reloadSpeed = 60;
    
    [Unity.VisualScripting.Serialize][Header("Pivot")]
    public Transform pivot;
    public Vector3 pivotPosOnPlayer, pivotRotOnPlayer;

    [Unity.VisualScripting.Serialize][Header("Weapon Stats")]
    public int wv_magazineSize = 30;
    public int wv_attackSpeed = 5;

    protected int attackDelayTicks = 0;
    public bool wv_isFullAuto;
    public Vector2 wv_spread;
    public float wv_recoilControl = 0.9f;
    public Sprite ammoType;
    public WEAPON_InaccuracyScript inaccuracySource;
    public float inaccuracy { get { if (inaccuracySource != null) { return inaccuracySource.getInaccuracy(); } else { return 0f; } } }

    [Unity.VisualScripting.Serialize][Header("Exposed Fields")]
    public int currentAmmo;
    /// <summary>
    /// Countdowns decremented in FixedUpdate, where any value above 0 blocks the actions that check
    /// it; equipDelayTicks keeps dropping below 0 because it is decremented unconditionally.
    /// </summary>
    public int reloadDelayTicks, equipDelayTicks;
    [ReadOnly]
    public Vector2 spread;

    public Transform tracerPos;

    #region OnStartClient
    /// <summary>
    /// The owning client that is not also the server takes its player from the client manager,
    /// while every other peer scans all players and keeps the last one with the same Owner
    /// connection.
    /// </summary>
    public override void OnStartClient() {
        //------------------------Set Source------------------------
        if (IsOwner && !IsServerInitialized) {
            source = CLIENT_ClientManager.Instance.pls;
        }
        else {
            PLAYER_PlayerScript[] players = FindObjectsByType<PLAYER_PlayerScript>(FindObjectsSortMode.None);
            foreach (PLAYER_PlayerScript player in players) {
                if (player.Owner == Owner) {    //Thin line between local/network players
                    source = player;
                }
            }
        }
        source.UpdateWeaponTransform(this);
        //------------------------Finish Setting Source------------------------
        
        currentAmmo = wv_magazineSize; //Set current ammo

        // Slot values other than 0 or 1 register the weapon in neither field.
        switch (slot.Value)                     //allows weapon to notify player
        {
            case 0:
                source.weapon0 = this; break;
            case 1:
                source.weapon1 = this; break;
        }

        //find audiosourcepools
        getAudioSourcePool();
    }
    #endregion
    #region Start
    /// <summary>
    /// Relies on source being set already; the player's Animator sits on this weapon's grandparent
    /// transform, and a missing inaccuracy script falls back to one on this GameObject.
    /// </summary>
    protected virtual void Start()
    {
        source.anim = transform.parent.parent.GetComponent<Animator>(); //reference player animator
        #region Raycast Setup
        if (inaccuracySource == null) { gameObject.TryGetComponent<WEAPON_InaccuracyScript>(out inaccuracySource); } //If inaccuracy source is not defined, but a script is attached to this file...
        if (inaccuracySource != null) { inaccuracySource.source = source; }    //If inaccuracySource still defined source to the source playerscript 
        #endregion

        #region Anim
        playAnimation("AN_WeaponEquip_" + equipAnim, wv_equipSpeed);
        #endregion

        //find audiosourcepools
        getAudioSourcePool();
    }
    #endregion
    #region RPCLogic
    /// <summary>
    /// Rebind and the enable toggle reset the Animator, then the state restarts on layer 0 at time
    /// 0. The rate is 128 / speed, so 128 is normal speed and the default 60 is about 2.13 times.
    /// </summary>
    public void playAnimation(string name, int speed, bool propagateToConnectedClients = false) {
        source.anim.Rebind();
        source.anim.enabled = false;
        source.anim.enabled = true;
        source.anim.speed = 128f / speed;
        source.anim.PlayInFixedTime("Base Layer." + name, 0, 0f);

        if (IsServerInitialized && propagateToConnectedClients) {
            playAnimation_RPC(name, speed);
        }
    }
    [ObserversRpc(ExcludeOwner = true)]
    public void playAnimation_RPC(string name, int speed) {
        source.anim.Rebind();
        source.anim.enabled = false;
        source.anim.enabled = true;
        source.anim.speed = 128f / speed;
        source.anim.PlayInFixedTime("Base Layer." + name, 0, 0f);
    }
    #endregion
    #region Vital Events/Funcs

    
    /// <summary>
    /// Every button counts as already held, so a button still down when the weapon is enabled must
    /// be released before its Fire hook can run.
    /// </summary>
    void OnEnable() { m1d = true; m2d = true; m3d = true; }
    public virtual void onEquip()
    {
        if (source.anim == null) { return; } //failsafe
        playAnimation("AN_WeaponEquip_" + equipAnim, wv_equipSpeed);
        equipDelayTicks = wv_equipSpeed;
    }
    /// <summary>
    /// An empty magazine or a running reload turns the press into a reload request, and a running
    /// equip swallows it; both paths return before m1d is set.
    /// </summary>
    public void evalMB0(bool state) //primary fire
    {
        if (!state)
        {
            m1d = false;
            return;
        }
        if (currentAmmo <= 0 || reloadDelayTicks > 0) { Reload(); return; }
        if (equipDelayTicks > 0) { return; }

        if (m1d == false) { FireMain(); }

        HeldMain();

        m1d = true;
    }
    protected virtual void FireMain() { }
    protected virtual void HeldMain() { }

    public void evalMB1(bool state) //secondary fire
    {
        if (!state)
        {
            m2d = false;
            return;
        }
        if (m2d == false) { FireSec(); }

        HeldSec();

        m2d = true;
    }
    protected virtual void FireSec() { }
    protected virtual void HeldSec() { }
    public void evalMB2(bool state) //third fire
    {
        if (!state)
        {
            m3d = false;
            return;
        }
        if (m3d == false) { FireThird(); }

        HeldThird();

        m3d = true;
    }
    protected virtual void FireThird() { }
    protected virtual void HeldThird() { }

    /// <summary>
    /// Starts the countdown and plays the reload animation for observers as well, unless the
    /// magazine is full or an equip or reload is running.
    /// </summary>
    public void Reload()    //Serv-only
    {
        if (currentAmmo == wv_magazineSize) { return; }
        if (reloadDelayTicks > 0 || equipDelayTicks > 0) { return; }
        reloadDelayTicks = wv_reloadSpeed;
        playAnimation("AN_WeaponReload_" + reloadAnim, wv_reloadSpeed, true);
    }

    /// <summary>
    /// With wv_reloadSpeed 60 the magazine refills on the 60th tick, when the counter reaches 0; a
    /// full magazine cuts the counter to 0 at once.
    /// </summary>
    public virtual void FixedUpdate()   //Serv-only
    {
        equipDelayTicks--;
        
        if (reloadDelayTicks <= 0) { return; }
        reloadDelayTicks--;

        if (currentAmmo == wv_magazineSize) { reloadDelayTicks = 0; }

        if (reloadDelayTicks == 0) { currentAmmo = wv_magazineSize; }       //process reloading
    }
    public virtual void onHitImmediate(Vector3 hitPoint) //Client-side
    {
        if (!IsOwner) {  return; }
        CLIENT_HitMarkerScript.Instance.TriggerHitMarkerBasic();    //Client-only; additional hitmarker for user convenience

        SFX_MainAudioSource.playSound(SFX_GenericHitSound, 0.1f);
    }
    protected virtual void onHitValidated(Vector3 hitPoint) { } //Server-side

    #endregion
}

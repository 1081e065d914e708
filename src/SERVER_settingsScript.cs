/*
 * Holds server-controlled movement and accuracy settings as FishNet SyncVars, so clients read the
 * server's values, and exposes a static Instance for lookup. When the server starts,
 * RevertSettingsToDefault copies each inspector default into its SyncVar through the private
 * setters. The same method is also on the component's context menu and does nothing off the
 * server.
 */
using FishNet.Managing;
using FishNet.Object;
using UnityEngine;
using UnityEngine.Serialization;

public class SERVER_settingsScript : NetworkBehaviour
{
    /// <summary>
    /// Set in OnStartNetwork, so it stays null until this object has started on the network. If
    /// there are several instances, the last one to start wins.
    /// </summary>
    public static SERVER_settingsScript Instance;

    /// <summary>
    /// FormerlySerializedAs keeps inspector values that were saved under the def_ names.
    /// </summary>
    [FormerlySerializedAs("def_moveSpeed")] public float defaultMoveSpeed;
    [FormerlySerializedAs("def_jumpForce")] public float defaultJumpForce;
    [FormerlySerializedAs("def_gravityMult")] public float defaultGravityMult;
    [FormerlySerializedAs("def_groundDrag")] public float defaultGroundDrag;
    [FormerlySerializedAs("def_aerialDrag")] public float defaultAerialDrag;
    /// <summary>
    /// Default for sv_maxClientLatency, which is 0.3 unless changed in the inspector.
    /// </summary>
    public float defaultMaxClientLatency = 0.3f;
    [FormerlySerializedAs("def_groundedLayers")] public LayerMask defaultGroundedLayers;
    [FormerlySerializedAs("def_safeAccuracy")] public bool defaultSafeAccuracy;

    /// <summary>
    /// Written only through the setters on the server; clients receive the values through FishNet
    /// synchronization.
    /// </summary>
    public readonly FishNet.Object.Synchronizing.SyncVar<float> sv_moveSpeed = new();
    public readonly FishNet.Object.Synchronizing.SyncVar<float> sv_jumpForce = new();
    public readonly FishNet.Object.Synchronizing.SyncVar<float> sv_gravityMult = new();
    public readonly FishNet.Object.Synchronizing.SyncVar<float> sv_groundDrag = new();
    public readonly FishNet.Object.Synchronizing.SyncVar<float> sv_aerialDrag = new();
    public readonly FishNet.Object.Synchronizing.SyncVar<float> sv_maxClientLatency = new ();
    public readonly FishNet.Object.Synchronizing.SyncVar<LayerMask> sv_groundedLayers = new();
    public readonly FishNet.Object.Synchronizing.SyncVar<bool> sv_safeAccuracy = new();

    //Set variable helpers
    private void set_moveSpeed(float value)
    {
        sv_moveSpeed.Value = value;
    }
    private void set_jumpForce(float value)
    {
        sv_jumpForce.Value = value;
    }
    private void set_gravityMult(float value)
    {
        sv_gravityMult.Value = value;
    }
    private void set_groundDrag(float value)
    {
        sv_groundDrag.Value = value;
    }
    private void set_aerialDrag(float value)
    {
        sv_aerialDrag.Value = value;
    }
    private void set_maxClientLatency(float value)
    {
        sv_maxClientLatency.Value = value;
    }
    private void set_groundedLayers(LayerMask value) {
        sv_groundedLayers.Value = value;
    }
    private void set_safeAccuracy(bool value) {
        sv_safeAccuracy.Value = value;
    }
    //Initialization
    public override void OnStartNetwork()
    {
        Instance = this;
    }
    public override void OnStartServer()
    {
        RevertSettingsToDefault();
    }
    [ContextMenu("Set Server Variables")]
    public void RevertSettingsToDefault()
    {   //only server should set this component's values. Prevent all others from doing so!
        // Off the server the method only logs a warning and changes nothing.
        if (!IsServerInitialized)
        {
            Debug.LogWarning("Cannot set server variables from non-server!");
            return;
        }
        set_moveSpeed(defaultMoveSpeed);
        set_jumpForce(defaultJumpForce);
        set_gravityMult(defaultGravityMult);
        set_groundDrag(defaultGroundDrag);
        set_aerialDrag(defaultAerialDrag);
        set_maxClientLatency(defaultMaxClientLatency);
        set_groundedLayers(defaultGroundedLayers);
        set_safeAccuracy(defaultSafeAccuracy);
    }
    //DEBUG CODE
    [ContextMenu("Print Server Variables")]
    public void printSVs()
    {
        // Debug helper on the context menu that prints the synchronized values as this instance
        // currently sees them, on either server or client.
        print(sv_moveSpeed.Value);
        print(sv_jumpForce.Value);
        print(sv_gravityMult.Value);
        print(sv_groundDrag.Value);
        print(sv_aerialDrag.Value);
        print(sv_groundedLayers.Value);
        print(sv_safeAccuracy.Value);
    }
}

/*
 * Singleton that holds the synced game state and runs the match flow. On the server or host,
 * pressing "o" calls StartGame. StartGame sets PLAY and starts every player's script on the
 * server, then an RPC starts them on clients, hides the main camera and stores it in lobbycam.
 * StopGame returns to LOBBY, and its RPC stops the local player and re-enables lobbycam, so it
 * needs an earlier start. While in the lobby, clients orbit the main camera. The scoreboard is
 * rebuilt every frame, and the server adds kills and deaths by owner ID.
 */
using System.Collections.Generic;
using FishNet;
using FishNet.Object;
using FishNet.Object.Synchronizing;
using FishNet.Object.Synchronizing.Internal;
using FishNet.Serializing;
using FishNet.Transporting;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;

public class SERVER_GameManagementScript : NetworkBehaviour
{
    /// <summary>
    /// Set on both server start and client start.
    /// </summary>
    public static SERVER_GameManagementScript Instance;

    public enum GameState {
        LOBBY,
        PLAY,
        PAUSE
    }

    public readonly SyncVar<GameState> currentGameState = new SyncVar<GameState>();

    [Serialize]
    [Header("Lobby")]
    public float lobby_cameraRotateSpeed = 0.1f;
    /// <summary>
    /// Orbit angle in radians; it only ever grows.
    /// </summary>
    float lobby_cameraRotatePosition;
    public float lobby_cameraDistance = 20f;
    
    public List<GameObject> spawnOnServerStart = new List<GameObject>();
    public List<GameObject> spawnOnClientStart = new List<GameObject>();

    public Camera lobbycam;

    public PLAYER_PlayerScript C_PlayerScr;

    public TextMeshProUGUI scoreboard;

    void SetGameState(GameState value) {
        currentGameState.Value = value;
    }

    public override void OnStartClient()
    {
        base.OnStartClient();
        Instance = this;
    }

    public override void OnStartServer()
    {
        Instance = this;
    }

    void Update() {
        if (IsServerInitialized || IsHostInitialized) {
            if (Input.GetKeyDown("o")) {
                StartGame();
            }
        }
        if (IsClientInitialized) {
            if (currentGameState.Value == GameState.LOBBY) {
                lobby_cameraRotatePosition += lobby_cameraRotateSpeed * Time.deltaTime;
                // Returning here also skips the scoreboard update for this frame.
                if (Camera.main == null) return;
                // Orbits the world origin in the XZ plane at the current height. At angle 0 with
                // distance 20 the camera sits at (20,y,0); at 0.1 rad/s a full circle takes about
                // 63 seconds.
                Camera.main.transform.position = new Vector3(Mathf.Cos(lobby_cameraRotatePosition) * lobby_cameraDistance, Camera.main.transform.position.y, Mathf.Sin(lobby_cameraRotatePosition) * lobby_cameraDistance);
                Camera.main.transform.LookAt(transform);
            }
        }
        UpdateScoreboard();
    }
    void UpdateScoreboard() {
        string s = "KILLS\n";

        foreach (KeyValuePair<int, PlayerData> e in NETWORK_PlayerDataManager.Instance._players)
        {
            // Each line reads "name - kills - deaths", with placeholders until the player script
            // exists. The object casts give both branches of the ternary one type.
            s = s + (e.Value.pls == null ? "name loading" : e.Value.pls.Name.Value) + " - " + (e.Value.pls == null ? "" : (object)e.Value.pls.kills.Value) + " - " + (e.Value.pls == null ? "" : (object)e.Value.pls.deaths.Value) + "\n";
        }

        scoreboard.text = s;
    }

    public void S_addKill(int ownerId) {
        NETWORK_PlayerDataManager.Instance._players[ownerId].pls.kills.Value++;
    }

    public void S_addDeath(int ownerId) {
        NETWORK_PlayerDataManager.Instance._players[ownerId].pls.deaths.Value++;
    }

    public void StartGame() {
        SetGameState(GameState.PLAY);
        foreach (KeyValuePair<int, PlayerData> e in NETWORK_PlayerDataManager.Instance._players)
        {
            e.Value.pls.S_startGame();
        }
        startGameRpc();
        // Hides the main camera locally on the caller as well.
        if (Camera.main != null) {
            lobbycam = Camera.main;
            Camera.main.gameObject.SetActive(false);
        }
    }

    [ObserversRpc]
    public void startGameRpc() {
        foreach (KeyValuePair<int, PlayerData> e in NETWORK_PlayerDataManager.Instance._players)
        {
            e.Value.pls.C_startGame();
        }
        if (Camera.main != null) {
            lobbycam = Camera.main;
            Camera.main.gameObject.SetActive(false);
        }
        // Opens and then at once closes the settings menu, leaving it closed.
        CLIENT_ClientManager.Instance.SetSettingsMenuOpenState(true);
        CLIENT_ClientManager.Instance.SetSettingsMenuOpenState(false);
    }

    public void StopGame() {
        SetGameState(GameState.LOBBY);
        stopGameRpc();
    }

    [ObserversRpc]
    public void stopGameRpc() {
        C_PlayerScr.stopGame();
        // lobbycam is only assigned during a start, so this depends on StartGame having run first.
        lobbycam.gameObject.SetActive(true);
    }
}

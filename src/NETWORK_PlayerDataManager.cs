/*
 * Keeps a table of connected players keyed by client id and fills it from FishNet connection
 * events. On the server, remote connections that start or stop add or remove entries. A client
 * that is not also the server first seeds the table from the clients it already knows, then
 * follows the client manager's remote connection events. Each subscription is taken in a start
 * callback and dropped in the matching stop callback.
 */
using System.Collections.Generic;
using FishNet;
using FishNet.Connection;
using FishNet.Managing.Server;
using FishNet.Object;
using FishNet.Serializing;
using FishNet.Transporting;
using UnityEngine;
[System.Serializable]

public class PlayerData
{
    public NetworkConnection Connection;
    public PLAYER_PlayerScript pls;
}

public class NETWORK_PlayerDataManager:NetworkBehaviour{
    public static NETWORK_PlayerDataManager Instance;
    
    public override void Awake()
    {
        base.Awake();
        
        Instance=this;
    }
    /// <summary>
    /// playerCount only mirrors the size of this table and is refreshed in Update, so it can be one
    /// frame behind.
    /// </summary>
    public Dictionary<int,PlayerData> _players=new Dictionary<int, PlayerData>();
    public int playerCount;
    public List<int> ids=new List<int>();
    void Update()
    {
        playerCount=_players.Count;
    }
    public override void OnStartServer()
    {
        base.OnStartServer();
        ServerManager.OnRemoteConnectionState+=HandleConnectionState;
    }
    public override void OnStartClient()
    {
        base.OnStartClient();
        foreach (var conn in ClientManager.Clients.Values)
        {
            AddPlayer(conn);
        }
        // A host already gets these events through the server subscription. The client handler is
        // therefore attached only when this is not also the server; otherwise each join would
        // reach AddPlayer twice and log a duplicate.
        if(!IsServerInitialized){ClientManager.OnRemoteConnectionState+=HandleConnectionStateClient;}
    }
    public override void OnStopServer()
    {
        base.OnStopServer();
        ServerManager.OnRemoteConnectionState-=HandleConnectionState;
    }
    public override void OnStopClient()
    {
        base.OnStopClient();
        ClientManager.OnRemoteConnectionState-=HandleConnectionStateClient;
    }
    void HandleConnectionState(NetworkConnection conn,RemoteConnectionStateArgs state)
    {
        if(state.ConnectionState==RemoteConnectionState.Started){
            AddPlayer(conn);
        }
        else if(state.ConnectionState==RemoteConnectionState.Stopped){
            RemovePlayer(conn);
        }
    }
    void HandleConnectionStateClient(RemoteConnectionStateArgs state)
    {
        // The client-side event carries only an id, so the connection object is looked up in the
        // client manager's Clients table.
        NetworkConnection conn=InstanceFinder.ClientManager.Clients[state.ConnectionId];
        if(state.ConnectionState==RemoteConnectionState.Started){
            AddPlayer(conn);
        }
        else if(state.ConnectionState==RemoteConnectionState.Stopped){
            RemovePlayer(conn);
        }
    }

    void AddPlayer(NetworkConnection conn)
    {
        int id=conn.ClientId;
        // A repeated id keeps the first entry and only logs.
        if(!_players.ContainsKey(id)){
            _players[id]=new PlayerData {Connection=conn};
        }
        else{
            print("Player already exists");
        }
    }

    void RemovePlayer(NetworkConnection conn)
    {
        int id=conn.ClientId;
        // Removing an id that is not in the table does nothing.
        if(_players.ContainsKey(id)){
            _players.Remove(id);
        }
    }
}

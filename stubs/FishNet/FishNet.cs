// Stand-in for the FishNet networking library in host mode: one program is server and local client
// at once, and other machines are stood in for by remote connections that live only on this server.
// RPCs run where they are called (stubs/CodeGen mends the two places where a host must differ).
using System;
using System.Collections.Generic;
using System.Linq;
using FishNet.Component.ColliderRollback;
using FishNet.Connection;
using FishNet.Managing;
using FishNet.Managing.Client;
using FishNet.Managing.Server;
using FishNet.Managing.Timing;
using FishNet.Managing.Transporting;
using FishNet.Object;
using FishNet.Transporting;
using FishNet.Transporting.Multipass;
using FishNet.Transporting.UTP;
using Unity.Services.Relay.Models;
using UnityEngine;

namespace FishNet
{
    public static class InstanceFinder
    {
        public static NetworkManager NetworkManager => UnityEngine.Object.FindObjectsByType<NetworkManager>(FindObjectsSortMode.None).FirstOrDefault();
        public static ServerManager ServerManager => NetworkManager?.ServerManager;
        public static ClientManager ClientManager => NetworkManager?.ClientManager;
    }
}

namespace FishNet.Connection
{
    public class NetworkConnection
    {
        internal static readonly NetworkConnection Empty = new NetworkConnection(-1, false);
        public int ClientId { get; }
        public bool IsLocalClient { get; }
        internal NetworkConnection(int clientId, bool isLocalClient) { ClientId = clientId; IsLocalClient = isLocalClient; }
        public override string ToString() => "Id [" + ClientId + "]";
    }
}

namespace FishNet.Transporting
{
    public enum Channel { Reliable, Unreliable }
    public enum RemoteConnectionState { Stopped, Started }

    public struct RemoteConnectionStateArgs
    {
        public RemoteConnectionState ConnectionState;
        public int ConnectionId;
        public RemoteConnectionStateArgs(RemoteConnectionState state, int connectionId) { ConnectionState = state; ConnectionId = connectionId; }
    }

    public abstract class Transport : MonoBehaviour { }
}

namespace FishNet.Transporting.Tugboat
{
    public class Tugboat : Transport { }
}

namespace FishNet.Transporting.UTP
{
    public class FishyUnityTransport : Transport
    {
        public RelayServerData relayServerData;
        public void SetRelayServerData(RelayServerData data) => relayServerData = data;
    }
}

namespace FishNet.Transporting.Multipass
{
    public class Multipass : Transport
    {
        public Transport clientTransport;
        public void SetClientTransport(Transport transport) => clientTransport = transport;
    }
}

namespace FishNet.Object
{
    [AttributeUsage(AttributeTargets.Method)] public class ServerRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class TargetRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)]
    public class ObserversRpcAttribute : Attribute { public bool ExcludeOwner { get; set; } }

    public class NetworkBehaviour : MonoBehaviour
    {
        [NonSerialized] internal bool networkStarted, serverStarted, clientStarted;
        [NonSerialized] internal NetworkConnection owner;

        public NetworkManager NetworkManager => InstanceFinder.NetworkManager;
        public ServerManager ServerManager => NetworkManager.ServerManager;
        public ClientManager ClientManager => NetworkManager.ClientManager;
        public TimeManager TimeManager => NetworkManager.TimeManager;
        public RollbackManager RollbackManager => NetworkManager.RollbackManager;

        public bool IsServerInitialized => serverStarted;
        public bool IsServerStarted => NetworkManager != null && NetworkManager.ServerManager.Started;
        public bool IsClientInitialized => clientStarted;
        public bool IsHostInitialized => serverStarted && clientStarted;
        public NetworkConnection Owner => owner ?? NetworkConnection.Empty;
        public int OwnerId => Owner.ClientId;
        public bool IsOwner => Owner.IsLocalClient;
        /// <summary>The owner, or the server for an object nobody owns.</summary>
        public bool HasAuthority => IsOwner || (serverStarted && Owner.ClientId < 0);

        public virtual void Awake() { }
        public virtual void OnStartNetwork() { }
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStopServer() { }
        public virtual void OnStopClient() { }
        public virtual void OnStopNetwork() { }
        public virtual void CreateReconcile() { }
    }
}

namespace FishNet.Object.Prediction
{
    [AttributeUsage(AttributeTargets.Method)] public class ReplicateAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ReconcileAttribute : Attribute { }

    [Flags]
    public enum ReplicateState { Invalid = 0, Ticked = 1, Replayed = 2, Created = 4 }

    public interface IReplicateData
    {
        uint GetTick();
        void SetTick(uint value);
        void Dispose();
    }

    public interface IReconcileData
    {
        uint GetTick();
        void SetTick(uint value);
        void Dispose();
    }
}

namespace FishNet.Object.Synchronizing
{
    public class SyncTypeSettings { }

    public class SyncVar<T>
    {
        T value;
        /// <summary>Raised once when Value is set to a different value.</summary>
        public event Action<T, T, bool> OnChange;
        public SyncVar() { }
        /// <summary>
        /// The settings are ignored in this stub, unlike FishNet, where they set such things as the
        /// send rate and who may read or write the value.
        /// </summary>
        public SyncVar(SyncTypeSettings settings) { }

        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                T previous = this.value;
                this.value = value;
                OnChange?.Invoke(previous, value, true);
            }
        }
    }
}

namespace FishNet.Component.ColliderRollback
{
    public enum RollbackPhysicsType { Physics, Physics2D }

    public class RollbackManager
    {
        // Inside one program there is no latency: at the shooter's tick the colliders already stand
        // where they stand now, so rolling back and returning leave them as they are.
        public void Rollback(PreciseTick pt, RollbackPhysicsType physicsType, bool asOwnerAndClientHost = false) { }
        public void Return() { }
    }
}

namespace FishNet.Managing.Timing
{
    public enum TickType { Tick, LocalTick, LastPacketTick }

    public struct PreciseTick
    {
        public uint Tick;
        public PreciseTick(uint tick) => Tick = tick;
        public override string ToString() => "Tick " + Tick;
    }

    public class TimeManager
    {
        public uint Tick { get; private set; }
        public event Action OnTick;
        public event Action OnPostTick;

        /// <summary>60 ticks a second, one per frame, while the server or a client runs.</summary>
        internal void RunTick()
        {
            OnTick?.Invoke();
            OnPostTick?.Invoke();
            Tick++;
        }

        /// <summary>
        /// The tick type is ignored in this stub: every type gives the current local tick with no
        /// fraction of a tick. In FishNet, LastPacketTick gives the tick of the last packet
        /// received, and a precise tick also carries the part of a tick already passed.
        /// </summary>
        public PreciseTick GetPreciseTick(TickType tickType) => new PreciseTick(Tick);

        /// <summary>Seconds from the tick to now.</summary>
        public double TimePassed(PreciseTick preciseTick, bool allowNegative = false)
        {
            double seconds = ((long)Tick - preciseTick.Tick) / 60.0;
            return allowNegative ? seconds : Math.Max(0, seconds);
        }
    }
}

namespace FishNet.Managing.Transporting
{
    public class TransportManager
    {
        readonly NetworkManager manager;
        internal TransportManager(NetworkManager manager) => this.manager = manager;
        public T GetTransport<T>() where T : Transport => manager.GetComponent<T>();
    }
}

namespace FishNet.Managing
{
    public class NetworkManager : MonoBehaviour
    {
        public ServerManager ServerManager { get; }
        public ClientManager ClientManager { get; }
        public TimeManager TimeManager { get; } = new TimeManager();
        public TransportManager TransportManager { get; }
        public RollbackManager RollbackManager { get; } = new RollbackManager();

        public NetworkManager()
        {
            ServerManager = new ServerManager(this);
            ClientManager = new ClientManager(this);
            TransportManager = new TransportManager(this);
        }

        void Awake() => FrameLoop.NetworkTick += Tick;
        void OnDestroy() => FrameLoop.NetworkTick -= Tick;
        void Tick() { if (ServerManager.Started || ClientManager.Started) TimeManager.RunTick(); }

        internal static void Call(NetworkBehaviour b, Action<NetworkBehaviour> callback, string name)
        {
            try { callback(b); }
            catch (Exception e) { Messages.Report(e, b, name); }
        }

        /// <summary>Starts behaviours on the server, and on the local client when it runs.</summary>
        internal void Start(NetworkBehaviour[] behaviours)
        {
            foreach (NetworkBehaviour b in behaviours) { b.networkStarted = true; Call(b, x => x.OnStartNetwork(), "OnStartNetwork"); }
            foreach (NetworkBehaviour b in behaviours) { b.serverStarted = true; Call(b, x => x.OnStartServer(), "OnStartServer"); }
            if (ClientManager.Started && ServerManager.Started) StartClient(behaviours);
        }

        internal void StartClient(IEnumerable<NetworkBehaviour> behaviours)
        {
            foreach (NetworkBehaviour b in behaviours.ToArray())
                if (b.networkStarted && !b.clientStarted && b != null) { b.clientStarted = true; Call(b, x => x.OnStartClient(), "OnStartClient"); }
        }
    }
}

namespace FishNet.Managing.Server
{
    public class ServerManager
    {
        readonly NetworkManager manager;
        int nextClientId;
        internal ServerManager(NetworkManager manager) => this.manager = manager;

        public bool Started { get; private set; }
        public Dictionary<int, NetworkConnection> Clients { get; } = new();
        public event Action<NetworkConnection, RemoteConnectionStateArgs> OnRemoteConnectionState;

        /// <summary>Starts the server: every network behaviour in the scene starts.</summary>
        public bool StartConnection()
        {
            if (Started) return false;
            // Scene behaviours start within this call in this stub, unlike FishNet, where the
            // server comes up through its transport and objects start only once the transport
            // reports that it started.
            Started = true;
            manager.Start(UnityEngine.Object.FindObjectsByType<NetworkBehaviour>(FindObjectsSortMode.None).Where(b => !b.networkStarted).ToArray());
            return true;
        }

        internal NetworkConnection Connect(bool local)
        {
            var connection = new NetworkConnection(nextClientId++, local);
            Clients[connection.ClientId] = connection;
            OnRemoteConnectionState?.Invoke(connection, new RemoteConnectionStateArgs(RemoteConnectionState.Started, connection.ClientId));
            return connection;
        }

        /// <summary>A stand-in remote client connects.</summary>
        internal NetworkConnection ConnectRemote() => Connect(false);

        /// <summary>A remote client leaves: its objects are despawned.</summary>
        internal void DisconnectRemote(NetworkConnection connection)
        {
            foreach (NetworkBehaviour b in UnityEngine.Component.all.OfType<NetworkBehaviour>().ToArray())
                if (b.owner == connection && b.networkStarted) Despawn(b.gameObject);
            Clients.Remove(connection.ClientId);
            OnRemoteConnectionState?.Invoke(connection, new RemoteConnectionStateArgs(RemoteConnectionState.Stopped, connection.ClientId));
        }

        public void Spawn(GameObject go, NetworkConnection ownerConnection = null)
        {
            // There is no check that the server has started, so behaviours start even while it is
            // stopped. FishNet refuses to spawn while the server is not active.
            NetworkBehaviour[] behaviours = go.GetComponentsInHierarchy().Where(b => !b.networkStarted).ToArray();
            foreach (NetworkBehaviour b in behaviours) b.owner = ownerConnection;
            manager.Start(behaviours);
        }

        public void Despawn(GameObject go)
        {
            foreach (NetworkBehaviour b in go.GetComponentsInHierarchy().Where(b => b.networkStarted))
            {
                if (b.clientStarted) NetworkManager.Call(b, x => x.OnStopClient(), "OnStopClient");
                NetworkManager.Call(b, x => x.OnStopServer(), "OnStopServer");
                NetworkManager.Call(b, x => x.OnStopNetwork(), "OnStopNetwork");
                b.networkStarted = b.serverStarted = b.clientStarted = false;
            }
            UnityEngine.Object.Destroy(go);
        }
    }

    internal static class HierarchyExtensions
    {
        internal static IEnumerable<NetworkBehaviour> GetComponentsInHierarchy(this GameObject go) =>
            go.SelfAndDescendants().SelectMany(g => g.GetComponents<NetworkBehaviour>());
    }
}

namespace FishNet.Managing.Client
{
    public class ClientManager
    {
        readonly NetworkManager manager;
        internal ClientManager(NetworkManager manager) => this.manager = manager;

        public bool Started { get; private set; }
        public Dictionary<int, NetworkConnection> Clients => manager.ServerManager.Clients;
        /// <summary>
        /// Nothing raises this event in this stub. FishNet raises it on a client when another
        /// client connects or leaves, if the server shares client ids.
        /// </summary>
        public event Action<RemoteConnectionStateArgs> OnRemoteConnectionState;

        /// <summary>With this program's server running, the local client connects as the next
        /// connection and every started object starts on it. Without one it connects through the
        /// client transport's relay data, but no server answers it here.</summary>
        public bool StartConnection()
        {
            if (Started) return false;
            Started = true;
            if (!manager.ServerManager.Started)
            {
                var relay = (manager.GetComponent<Multipass>()?.clientTransport as FishyUnityTransport)?.relayServerData;
                Debug.Log("Client connecting through relay allocation " + relay?.AllocationId);
                return true;
            }
            manager.ServerManager.Connect(true);
            manager.StartClient(UnityEngine.Object.FindObjectsByType<NetworkBehaviour>(FindObjectsSortMode.None));
            return true;
        }
    }
}

namespace FishNet.Managing.Collections { internal class NamespacePlaceholder { } }
namespace FishNet.Serializing { internal class NamespacePlaceholder { } }
namespace FishNet.CodeGenerating { internal class NamespacePlaceholder { } }
namespace FishNet.Object.Synchronizing.Internal { internal class NamespacePlaceholder { } }
namespace GameKit.Dependencies.Utilities { internal class NamespacePlaceholder { } }
namespace GameKit.Dependencies.Utilities.Types { internal class NamespacePlaceholder { } }

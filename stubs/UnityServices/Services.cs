// Stand-in for Unity Gaming Services: Core, anonymous sign-in (Authentication) and Relay. Relay
// allocations and join codes live in a registry file that every program on this machine shares
// ($RELAY_REGISTRY_FILE, else relay-registry.txt in the temp folder), so a second program can join
// by code. Everything completes at once.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Unity.Services.Relay.Models;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        /// <summary>
        /// Completes at once without initializing anything, unlike the real InitializeAsync.
        /// </summary>
        public static Task InitializeAsync() => Task.CompletedTask;
    }
}

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();
        public event Action SignedIn;
        public string PlayerId { get; private set; }

        public Task SignInAnonymouslyAsync()
        {
            // No service is contacted: each call just makes a fresh random 28-character hex id and
            // raises SignedIn at once.
            PlayerId = Guid.NewGuid().ToString("N").Substring(0, 28);
            SignedIn?.Invoke();
            return Task.CompletedTask;
        }
    }
}

namespace Unity.Services.Relay.Models
{
    public class Allocation
    {
        public Guid AllocationId { get; internal set; }
    }

    public class JoinAllocation : Allocation { }

    public class RelayServerData
    {
        public Guid AllocationId { get; internal set; }
        public string ConnectionType { get; internal set; }
    }
}

namespace Unity.Services.Relay
{
    public class RelayServiceException : Exception
    {
        public RelayServiceException(string message) : base(message) { }
    }

    public static class AllocationUtils
    {
        public static RelayServerData ToRelayServerData(Allocation allocation, string connectionType) =>
            new RelayServerData { AllocationId = allocation.AllocationId, ConnectionType = connectionType };
    }

    public class RelayService
    {
        public static RelayService Instance { get; } = new RelayService();
        static readonly Random random = new Random();

        static string Registry => Environment.GetEnvironmentVariable("RELAY_REGISTRY_FILE") is { Length: > 0 } p ? p
            : Path.Combine(Path.GetTempPath(), "relay-registry.txt");

        /// <summary>
        /// maxConnections is ignored in this stub, while the real Relay service uses it as the
        /// allocation's connection limit.
        /// </summary>
        public Task<Allocation> CreateAllocationAsync(int maxConnections) =>
            Task.FromResult(new Allocation { AllocationId = Guid.NewGuid() });

        /// <summary>A 6-character code (A-Z, 0-9) for the allocation, kept in the registry file.</summary>
        public Task<string> GetJoinCodeAsync(Guid allocationId)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
            string code = new string(Enumerable.Range(0, 6).Select(_ => chars[random.Next(chars.Length)]).ToArray());
            File.AppendAllLines(Registry, new[] { code + " " + allocationId });
            return Task.FromResult(code);
        }

        public Task<JoinAllocation> JoinAllocationAsync(string joinCode)
        {
            string line = File.Exists(Registry) ? File.ReadAllLines(Registry).LastOrDefault(l => l.StartsWith(joinCode.ToUpperInvariant() + " ")) : null;
            if (line == null) throw new RelayServiceException("Join code not found: " + joinCode);
            return Task.FromResult(new JoinAllocation { AllocationId = Guid.Parse(line.Split(' ')[1]) });
        }
    }
}

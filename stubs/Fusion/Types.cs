// Stand-in for Photon Fusion 1.x (Fusion namespace): the value types, attributes, enums and interfaces the game uses.
using System;
using System.Collections.Generic;

namespace Fusion
{
    /// <summary>
    /// Only three modes exist here, while Fusion's GameMode also has Single, Shared and Server.
    /// </summary>
    public enum GameMode
    {
        Host,
        Client,
        AutoHostOrClient
    }

    public enum SessionLobby
    {
        ClientServer
    }

    public enum ShutdownReason
    {
        Ok,
        GameNotFound,
        GameIsFull,
        GameClosed,
        GameIdAlreadyExists
    }

    public enum RpcSources
    {
        All,
        StateAuthority,
        InputAuthority
    }

    public enum RpcTargets
    {
        All,
        StateAuthority,
        InputAuthority
    }

    [Flags]
    public enum HitOptions
    {
        /// <summary>
        /// Only None is defined here, while Fusion's HitOptions carries further flags for its
        /// lag-compensated queries.
        /// </summary>
        None = 0
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class NetworkedAttribute : Attribute
    {
        public string OnChanged { get; set; }
    }

    // RPCs are plain calls here: the attribute only marks them.
    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
    {
        public RpcAttribute()
        {
        }

        /// <summary>
        /// The sources and targets are dropped, so nothing here limits who may invoke an RPC or who
        /// receives it, unlike Fusion, which enforces both.
        /// </summary>
        public RpcAttribute(RpcSources sources, RpcTargets targets)
        {
        }
    }

    public interface INetworkInput
    {
    }

    public interface IPlayerJoined
    {
        void PlayerJoined(PlayerRef player);
    }

    public interface IPlayerLeft
    {
        void PlayerLeft(PlayerRef player);
    }

    public interface IBeforeUpdate
    {
        void BeforeUpdate();
    }

    public interface INetworkRunnerCallbacks
    {
        void OnInput(NetworkRunner runner, NetworkInput input);
        void OnSessionListUpdated(NetworkRunner runner, List<SessionInfo> sessionList);
    }

    public interface INetworkObjectPool
    {
        NetworkObject AcquireInstance(NetworkRunner runner, NetworkPrefabInfo info);
        void ReleaseInstance(NetworkRunner runner, NetworkObject instance, bool isSceneObject);
    }

    // The local player's input of one tick: the OnInput callbacks Set it.
    public sealed class NetworkInput
    {
        internal INetworkInput Value;

        public void Set<T>(T input) where T : struct, INetworkInput
        {
            Value = input;
        }
    }

    public struct PlayerRef : IEquatable<PlayerRef>
    {
        public static PlayerRef None => default;

        public int PlayerId { get; }

        internal PlayerRef(int id)
        {
            PlayerId = id;
        }

        internal bool IsValid => PlayerId > 0;

        public bool Equals(PlayerRef other) => PlayerId == other.PlayerId;
        public override bool Equals(object obj) => obj is PlayerRef other && Equals(other);
        public override int GetHashCode() => PlayerId;
        public static bool operator ==(PlayerRef a, PlayerRef b) => a.PlayerId == b.PlayerId;
        public static bool operator !=(PlayerRef a, PlayerRef b) => a.PlayerId != b.PlayerId;
        public override string ToString() => IsValid ? $"[Player:{PlayerId}]" : "[Player:None]";
    }

    public struct RpcInfo
    {
        private bool remote;

        public PlayerRef Source { get; private set; }
        public bool IsInvokeLocal => !remote;

        internal static RpcInfo FromRemote(PlayerRef source)
        {
            return new RpcInfo { remote = true, Source = source };
        }
    }

    public struct NetworkBool : IEquatable<NetworkBool>
    {
        private readonly bool value;

        private NetworkBool(bool value)
        {
            this.value = value;
        }

        public static implicit operator bool(NetworkBool b) => b.value;
        public static implicit operator NetworkBool(bool b) => new NetworkBool(b);
        public bool Equals(NetworkBool other) => value == other.value;
        public override bool Equals(object obj) => obj is NetworkBool other && Equals(other);
        public override int GetHashCode() => value.GetHashCode();
        public static bool operator ==(NetworkBool a, NetworkBool b) => a.value == b.value;
        public static bool operator !=(NetworkBool a, NetworkBool b) => a.value != b.value;
        public override string ToString() => value.ToString();
    }

    // Capacity marker of NetworkString<_16>: 16 characters.
    public struct _16
    {
    }

    public struct NetworkString<TSize> : IEquatable<NetworkString<TSize>> where TSize : unmanaged
    {
        private static readonly int Capacity = int.Parse(typeof(TSize).Name.Substring(1));
        private readonly string value;

        private NetworkString(string text)
        {
            text ??= "";
            value = text.Length > Capacity ? text.Substring(0, Capacity) : text;
        }

        public string Value => value ?? "";

        public static implicit operator NetworkString<TSize>(string text) => new NetworkString<TSize>(text);
        public bool Equals(NetworkString<TSize> other) => Value == other.Value;
        public override bool Equals(object obj) => obj is NetworkString<TSize> other && Equals(other);
        public override int GetHashCode() => Value.GetHashCode();
        public static bool operator ==(NetworkString<TSize> a, NetworkString<TSize> b) => a.Value == b.Value;
        public static bool operator !=(NetworkString<TSize> a, NetworkString<TSize> b) => a.Value != b.Value;
        public override string ToString() => Value;
    }

    // Up to 32 buttons, one bit each, numbered by the enum's value.
    public struct NetworkButtons : IEquatable<NetworkButtons>
    {
        private int bits;

        private static int Bit<T>(T button) where T : struct, Enum => 1 << Convert.ToInt32(button);

        public void Set<T>(T button, bool state) where T : struct, Enum
        {
            bits = state ? bits | Bit(button) : bits & ~Bit(button);
        }

        public bool IsSet<T>(T button) where T : struct, Enum => (bits & Bit(button)) != 0;

        public NetworkButtons GetPressed(NetworkButtons previous)
        {
            return new NetworkButtons { bits = bits & ~previous.bits };
        }

        public bool WasPressed<T>(NetworkButtons previous, T button) where T : struct, Enum
        {
            return !previous.IsSet(button) && IsSet(button);
        }

        public bool WasReleased<T>(NetworkButtons previous, T button) where T : struct, Enum
        {
            return previous.IsSet(button) && !IsSet(button);
        }

        public bool Equals(NetworkButtons other) => bits == other.bits;
        public override bool Equals(object obj) => obj is NetworkButtons other && Equals(other);
        public override int GetHashCode() => bits;
    }

    // A countdown in ticks; the default value is a timer that is not running.
    public struct TickTimer : IEquatable<TickTimer>
    {
        private int target;

        public static TickTimer None => default;

        public bool IsRunning => target > 0;

        public static TickTimer CreateFromSeconds(NetworkRunner runner, float delayInSeconds)
        {
            int ticks = (int)Math.Ceiling(delayInSeconds / runner.DeltaTime - 0.0001);
            return new TickTimer { target = runner.Tick + Math.Max(0, ticks) };
        }

        public bool Expired(NetworkRunner runner) => IsRunning && runner.Tick >= target;

        public bool ExpiredOrNotRunning(NetworkRunner runner) => !IsRunning || Expired(runner);

        public float? RemainingTime(NetworkRunner runner)
        {
            if (!IsRunning)
            {
                return null;
            }
            return Math.Max(0, target - runner.Tick) * runner.DeltaTime;
        }

        public bool Equals(TickTimer other) => target == other.target;
        public override bool Equals(object obj) => obj is TickTimer other && Equals(other);
        public override int GetHashCode() => target;
        public static bool operator ==(TickTimer a, TickTimer b) => a.target == b.target;
        public static bool operator !=(TickTimer a, TickTimer b) => a.target != b.target;
    }

    [Serializable]
    public struct NetworkObjectGuid : IEquatable<NetworkObjectGuid>
    {
        private Guid value;

        public NetworkObjectGuid(string guid)
        {
            value = Guid.Parse(guid);
        }

        public bool Equals(NetworkObjectGuid other) => value == other.value;
        public override bool Equals(object obj) => obj is NetworkObjectGuid other && Equals(other);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => value.ToString("N");
    }

    [Serializable]
    public struct NetworkPrefabRef : IEquatable<NetworkPrefabRef>
    {
        private NetworkObjectGuid guid;

        public static NetworkPrefabRef Empty => default;

        public NetworkPrefabRef(string guid)
        {
            this.guid = new NetworkObjectGuid(guid);
        }

        public bool Equals(NetworkPrefabRef other) => guid.Equals(other.guid);
        public override bool Equals(object obj) => obj is NetworkPrefabRef other && Equals(other);
        public override int GetHashCode() => guid.GetHashCode();
        public static bool operator ==(NetworkPrefabRef a, NetworkPrefabRef b) => a.Equals(b);
        public static bool operator !=(NetworkPrefabRef a, NetworkPrefabRef b) => !a.Equals(b);
        public override string ToString() => guid.ToString();
    }

    // Index of an entry of NetworkProjectConfigAsset.Prefabs.
    public struct NetworkPrefabId
    {
        internal int Index;
    }

    public struct NetworkPrefabInfo
    {
        public NetworkPrefabId Prefab;
    }

    // A build index of a scene; the default means "no scene to load".
    public struct SceneRef
    {
        internal int Index;
        internal bool IsValid;

        public static implicit operator SceneRef(int index) => new SceneRef { Index = index, IsValid = true };
    }

    public class StartGameArgs
    {
        public GameMode GameMode;
        public string SessionName;
        public int? PlayerCount;
        public SceneRef Scene;
        public INetworkObjectPool ObjectPool;
    }

    public struct StartGameResult
    {
        public bool Ok { get; internal set; }
        public ShutdownReason ShutdownReason { get; internal set; }
    }

    public class SessionInfo
    {
        internal NetworkRunner Owner;
        private bool isOpen = true;

        public string Name { get; internal set; }
        public int PlayerCount { get; internal set; }
        public int MaxPlayers { get; internal set; }

        public bool IsOpen
        {
            get => isOpen;
            set
            {
                isOpen = value;
                Owner?.WriteSessionFile();
            }
        }
    }

    public struct LagCompensatedHit
    {
        public Hitbox Hitbox;
        public UnityEngine.GameObject GameObject;
    }
}

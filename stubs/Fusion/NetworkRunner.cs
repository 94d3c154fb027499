// Stand-in for Photon Fusion 1.x (Fusion namespace): the NetworkRunner, one simulation per process whose sessions are files in a folder.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Debug = UnityEngine.Debug;

namespace Fusion
{
    public class NetworkRunner : MonoBehaviour
    {
        private readonly List<INetworkRunnerCallbacks> callbacks = new List<INetworkRunnerCallbacks>();
        private readonly List<NetworkObject> objects = new List<NetworkObject>();
        private readonly List<SimulationBehaviour> sceneBehaviours = new List<SimulationBehaviour>();
        private readonly List<PlayerRef> players = new List<PlayerRef>();
        private readonly Dictionary<PlayerRef, NetworkObject> playerObjects = new Dictionary<PlayerRef, NetworkObject>();
        private readonly Dictionary<PlayerRef, INetworkInput> remoteInputs = new Dictionary<PlayerRef, INetworkInput>();
        private INetworkInput localInput;
        private INetworkObjectPool pool;
        private int nextPlayerId = 1;
        private int otherPlayers;
        private bool subscribed;
        private bool closed;
        private bool inLobby;
        private int lobbyFrames;
        private string lobbyState;
        private string sessionFile;

        public bool ProvideInput { get; set; }
        public bool IsRunning { get; private set; }
        public GameMode GameMode { get; private set; }
        public bool IsServer => IsRunning && GameMode != GameMode.Client;
        public bool IsClient => IsRunning && GameMode == GameMode.Client;
        public PlayerRef LocalPlayer { get; private set; }
        public int Tick { get; private set; }
        /// <summary>
        /// This is always the fixed physics step here, whereas Fusion derives Runner.DeltaTime from
        /// the configured tick rate.
        /// </summary>
        public float DeltaTime => Time.fixedDeltaTime;
        public SessionInfo SessionInfo { get; private set; }
        public IEnumerable<PlayerRef> ActivePlayers => players.ToArray();
        public HitboxManager LagCompensation { get; } = new HitboxManager();

        public void AddCallbacks(params INetworkRunnerCallbacks[] newCallbacks)
        {
            callbacks.AddRange(newCallbacks);
        }

        /// <summary>
        /// The returned task is already complete here, while in Fusion StartGame finishes
        /// asynchronously after connecting to the Photon cloud.
        /// </summary>
        public Task<StartGameResult> StartGame(StartGameArgs args)
        {
            inLobby = false;
            var mode = args.GameMode;
            var name = args.SessionName;
            var sessions = ReadSessions();
            if (mode == GameMode.AutoHostOrClient)
            {
                var open = sessions.Find(s => s.IsOpen && s.PlayerCount < s.MaxPlayers && (string.IsNullOrEmpty(name) || s.Name == name));
                mode = open != null ? GameMode.Client : GameMode.Host;
                name = open != null ? open.Name : name;
            }
            var joined = mode == GameMode.Client ? sessions.Find(s => s.Name == name) : null;
            ShutdownReason? failure = null;
            if (mode == GameMode.Client)
            {
                failure = joined == null ? ShutdownReason.GameNotFound
                    : !joined.IsOpen ? ShutdownReason.GameClosed
                    : joined.PlayerCount >= joined.MaxPlayers ? ShutdownReason.GameIsFull
                    : null;
            }
            else if (!string.IsNullOrEmpty(name) && sessions.Exists(s => s.Name == name))
            {
                failure = ShutdownReason.GameIdAlreadyExists;
            }
            if (failure != null)
            {
                Close();
                return Task.FromResult(new StartGameResult { Ok = false, ShutdownReason = failure.Value });
            }

            GameMode = mode;
            // A null ObjectPool is stored as is here, and no default pool takes its place as it
            // does in Fusion.
            pool = args.ObjectPool;
            IsRunning = true;
            Tick = 0;
            otherPlayers = joined?.PlayerCount ?? 0;
            nextPlayerId = otherPlayers + 1;
            SessionInfo = new SessionInfo
            {
                Name = string.IsNullOrEmpty(name) ? Guid.NewGuid().ToString("N").Substring(0, 8) : name,
                MaxPlayers = joined?.MaxPlayers ?? args.PlayerCount ?? 10,
                Owner = this
            };
            LocalPlayer = new PlayerRef(nextPlayerId++);
            players.Add(LocalPlayer);
            Subscribe();

            if (args.Scene.IsValid)
            {
                SceneManager.LoadScene(args.Scene.Index);
            }
            foreach (var behaviour in FindObjectsOfType<SimulationBehaviour>(true))
            {
                if (!(behaviour is NetworkBehaviour) && !behaviour.Attached && OwnerOf(behaviour) == null)
                {
                    behaviour.Runner = this;
                    behaviour.Attached = true;
                    sceneBehaviours.Add(behaviour);
                }
            }
            foreach (var sceneObject in FindObjectsOfType<NetworkObject>(true))
            {
                if (!sceneObject.Attached)
                {
                    sceneObject.IsSceneObject = true;
                    Attach(sceneObject, false);
                }
            }
            UpdateSession();
            PlayerJoined(LocalPlayer);
            return Task.FromResult(new StartGameResult { Ok = true, ShutdownReason = ShutdownReason.Ok });
        }

        public Task<StartGameResult> JoinSessionLobby(SessionLobby lobby)
        {
            inLobby = true;
            lobbyState = null;
            lobbyFrames = 0;
            Subscribe();
            PollLobby();
            return Task.FromResult(new StartGameResult { Ok = true, ShutdownReason = ShutdownReason.Ok });
        }

        /// <summary>
        /// This takes no arguments and destroys only this component, whereas Fusion's Shutdown
        /// destroys the runner's GameObject by default and calls OnShutdown on the registered
        /// callbacks, which never happens here.
        /// </summary>
        public Task Shutdown()
        {
            if (closed)
            {
                return Task.CompletedTask;
            }
            foreach (var networkObject in objects.ToArray())
            {
                if (networkObject != null && networkObject.Attached)
                {
                    Remove(networkObject, !networkObject.IsSceneObject);
                }
            }
            foreach (var behaviour in sceneBehaviours)
            {
                if (behaviour != null)
                {
                    behaviour.Attached = false;
                }
            }
            sceneBehaviours.Clear();
            Close();
            return Task.CompletedTask;
        }

        // Stops everything and removes the runner component.
        private void Close()
        {
            closed = true;
            Stop();
            Destroy(this);
        }

        private void Stop()
        {
            IsRunning = false;
            inLobby = false;
            if (sessionFile != null)
            {
                File.Delete(sessionFile);
                sessionFile = null;
            }
            if (subscribed)
            {
                Host.NetworkTick -= OnNetworkTick;
                subscribed = false;
            }
        }

        private void OnDestroy()
        {
            Stop();
        }

        private void Subscribe()
        {
            if (!subscribed)
            {
                Host.NetworkTick += OnNetworkTick;
                subscribed = true;
            }
        }

        private void OnNetworkTick()
        {
            if (this == null)
            {
                Stop();
                return;
            }
            if (inLobby && ++lobbyFrames % 30 == 0)
            {
                PollLobby();
            }
            if (!IsRunning)
            {
                return;
            }
            Tick++;
            var behaviours = AllBehaviours();
            foreach (var behaviour in behaviours)
            {
                if (behaviour is IBeforeUpdate beforeUpdate && Live(behaviour))
                {
                    Safe(beforeUpdate.BeforeUpdate);
                }
            }
            localInput = null;
            if (ProvideInput && LocalPlayer.IsValid)
            {
                var input = new NetworkInput();
                foreach (var callback in callbacks.ToArray())
                {
                    Safe(() => callback.OnInput(this, input));
                }
                localInput = input.Value;
            }
            foreach (var behaviour in behaviours)
            {
                if (Live(behaviour))
                {
                    Safe(behaviour.FixedUpdateNetwork);
                }
            }
            // Render runs once per network tick here, right after FixedUpdateNetwork, while Fusion
            // calls Render once per rendered frame.
            foreach (var behaviour in behaviours)
            {
                if (Live(behaviour))
                {
                    Safe(behaviour.Render);
                }
            }
            CheckChanges();
        }

        private static bool Live(SimulationBehaviour behaviour)
        {
            return behaviour != null && behaviour.Attached && behaviour.isActiveAndEnabled;
        }

        private List<SimulationBehaviour> AllBehaviours()
        {
            objects.RemoveAll(o => o == null);
            sceneBehaviours.RemoveAll(b => b == null);
            var all = new List<SimulationBehaviour>(sceneBehaviours);
            foreach (var networkObject in objects)
            {
                all.AddRange(networkObject.Behaviours);
            }
            return all;
        }

        private void CheckChanges()
        {
            foreach (var behaviour in AllBehaviours())
            {
                if (behaviour is NetworkBehaviour networkBehaviour && behaviour != null && behaviour.Attached)
                {
                    Networked.CheckChanges(networkBehaviour);
                }
            }
        }

        internal static void Safe(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Engine.LogException(e);
            }
        }

        // ---- Objects ----

        private static NetworkObject OwnerOf(Component component)
        {
            for (var t = component.transform; t != null; t = t.parent)
            {
                var networkObject = t.GetComponent<NetworkObject>();
                if (networkObject != null)
                {
                    return networkObject;
                }
            }
            return null;
        }

        private void Attach(NetworkObject networkObject, bool spawned)
        {
            networkObject.Runner = this;
            networkObject.Attached = true;
            networkObject.Behaviours = networkObject.GetComponentsInChildren<SimulationBehaviour>(true).Where(b => OwnerOf(b) == networkObject).ToList();
            var networkBehaviours = new List<NetworkBehaviour>();
            foreach (var behaviour in networkObject.Behaviours)
            {
                behaviour.Runner = this;
                behaviour.Attached = true;
                if (behaviour is NetworkBehaviour networkBehaviour)
                {
                    networkBehaviour.Object = networkObject;
                    networkBehaviours.Add(networkBehaviour);
                }
            }
            objects.Add(networkObject);
            foreach (var networkBehaviour in networkBehaviours)
            {
                if (spawned)
                {
                    Networked.ResetToFresh(networkBehaviour);
                }
                Networked.TakeSnapshot(networkBehaviour);
            }
            foreach (var networkBehaviour in networkBehaviours)
            {
                if (!networkObject.Attached)
                {
                    break;
                }
                Safe(networkBehaviour.Spawned);
            }
        }

        public NetworkObject Spawn(NetworkPrefabRef prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null)
        {
            int index = prefab == NetworkPrefabRef.Empty ? -1 : NetworkProjectConfigAsset.IndexOf(e => e.AssetGuid.ToString() == prefab.ToString());
            if (index < 0)
            {
                Debug.LogError($"Spawn: no prefab with the ref {prefab}");
                return null;
            }
            return Spawn(index, position, rotation, inputAuthority);
        }

        public NetworkObject Spawn(GameObject prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null)
        {
            return Spawn(prefab != null ? prefab.GetComponent<NetworkObject>() : null, position, rotation, inputAuthority);
        }

        public NetworkObject Spawn(NetworkObject prefab, Vector3? position = null, Quaternion? rotation = null, PlayerRef? inputAuthority = null)
        {
            if (prefab == null)
            {
                Debug.LogError("Spawn: the prefab has no NetworkObject");
                return null;
            }
            return Spawn(NetworkProjectConfigAsset.IndexOf(e => e.Prefab == prefab), position, rotation, inputAuthority);
        }

        private NetworkObject Spawn(int index, Vector3? position, Quaternion? rotation, PlayerRef? inputAuthority)
        {
            // Only the running check is made here, so a client may spawn too, while Fusion lets
            // only the state authority spawn.
            if (!IsRunning)
            {
                Debug.LogError("Spawn: the runner is not running");
                return null;
            }
            var instance = pool.AcquireInstance(this, new NetworkPrefabInfo { Prefab = new NetworkPrefabId { Index = index } });
            if (position.HasValue)
            {
                instance.transform.position = position.Value;
            }
            if (rotation.HasValue)
            {
                instance.transform.rotation = rotation.Value;
            }
            instance.InputAuthority = inputAuthority ?? PlayerRef.None;
            instance.FromPool = true;
            instance.IsSceneObject = false;
            Attach(instance, true);
            return instance;
        }

        public void Despawn(NetworkObject networkObject, bool allowPredicted = false)
        {
            if (networkObject != null && networkObject.Attached && networkObject.Runner == this)
            {
                Remove(networkObject, true);
            }
        }

        // Despawned on the object's behaviours, detach, then back to the pool or destroyed when release is set.
        private void Remove(NetworkObject networkObject, bool release)
        {
            networkObject.Attached = false;
            foreach (var behaviour in networkObject.Behaviours)
            {
                if (behaviour is NetworkBehaviour networkBehaviour && behaviour != null)
                {
                    Safe(() => networkBehaviour.Despawned(this, false));
                }
            }
            foreach (var behaviour in networkObject.Behaviours)
            {
                behaviour.Attached = false;
            }
            objects.RemoveAll(o => ReferenceEquals(o, networkObject));
            foreach (var player in playerObjects.Where(p => ReferenceEquals(p.Value, networkObject)).Select(p => p.Key).ToList())
            {
                playerObjects.Remove(player);
            }
            if (!release || networkObject == null)
            {
                return;
            }
            if (networkObject.FromPool)
            {
                pool.ReleaseInstance(this, networkObject, networkObject.IsSceneObject);
            }
            else
            {
                Destroy(networkObject.gameObject);
            }
        }

        public PhysicsScene GetPhysicsScene()
        {
            // This is always the default physics scene here, while Fusion can give each runner its
            // own scene when several peers run in one process.
            return Physics.defaultPhysicsScene;
        }

        // ---- Players and input ----

        public void SetPlayerObject(PlayerRef player, NetworkObject networkObject)
        {
            playerObjects[player] = networkObject;
        }

        public bool TryGetPlayerObject(PlayerRef player, out NetworkObject networkObject)
        {
            return playerObjects.TryGetValue(player, out networkObject) && networkObject != null;
        }

        public NetworkObject GetPlayerObject(PlayerRef player)
        {
            return TryGetPlayerObject(player, out var networkObject) ? networkObject : null;
        }

        public bool TryGetInputForPlayer<T>(PlayerRef player, out T input) where T : struct, INetworkInput
        {
            INetworkInput value = null;
            if (player.IsValid && player == LocalPlayer)
            {
                value = localInput;
            }
            else if (player.IsValid)
            {
                remoteInputs.TryGetValue(player, out value);
            }
            input = value is T typed ? typed : default;
            return value is T;
        }

        // ---- Remote peers (host side) ----

        public PlayerRef AddRemotePlayer()
        {
            if (!IsRunning || SessionInfo.PlayerCount >= SessionInfo.MaxPlayers)
            {
                Debug.LogWarning("AddRemotePlayer: the session is not running or full");
                return PlayerRef.None;
            }
            var player = new PlayerRef(nextPlayerId++);
            players.Add(player);
            UpdateSession();
            PlayerJoined(player);
            return player;
        }

        public void RemoveRemotePlayer(PlayerRef player)
        {
            if (player == LocalPlayer || !players.Remove(player))
            {
                return;
            }
            remoteInputs.Remove(player);
            UpdateSession();
            foreach (var behaviour in AllBehaviours())
            {
                // As with joins, OnPlayerLeft on the registered callbacks is never called here,
                // unlike Fusion.
                if (behaviour is IPlayerLeft left && behaviour.Attached)
                {
                    Safe(() => left.PlayerLeft(player));
                }
            }
        }

        public void SetRemoteInput(PlayerRef player, INetworkInput input)
        {
            remoteInputs[player] = input;
        }

        // Runs an [Rpc] method as sent by a remote player: a trailing RpcInfo gets the source, args are converted.
        public void DeliverRpc(PlayerRef source, NetworkBehaviour behaviour, string method, params object[] args)
        {
            MethodInfo target = null;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = behaviour.GetType(); target == null && t != null; t = t.BaseType)
            {
                target = t.GetMethod(method, flags);
            }
            if (target == null)
            {
                Debug.LogError($"DeliverRpc: {behaviour.GetType().Name} has no method {method}");
                return;
            }
            var parameters = target.GetParameters();
            var values = new object[parameters.Length];
            int next = 0;
            for (int i = 0; i < parameters.Length; i++)
            {
                var type = parameters[i].ParameterType;
                if (type == typeof(RpcInfo))
                {
                    values[i] = RpcInfo.FromRemote(source);
                }
                else
                {
                    values[i] = ConvertArg(args[next++], type);
                }
            }
            Safe(() => target.Invoke(behaviour, values));
            CheckChanges();
        }

        private static object ConvertArg(object value, Type type)
        {
            return type.IsInstanceOfType(value) ? value : type.GetMethod("op_Implicit", new[] { value.GetType() }).Invoke(null, new[] { value });
        }

        private void PlayerJoined(PlayerRef player)
        {
            // Only IPlayerJoined behaviours hear of the join here;
            // INetworkRunnerCallbacks.OnPlayerJoined, which Fusion also calls, is never called.
            foreach (var behaviour in AllBehaviours())
            {
                if (behaviour is IPlayerJoined joined && behaviour.Attached)
                {
                    Safe(() => joined.PlayerJoined(player));
                }
            }
        }

        // ---- Sessions: one file per hosted session in the sessions folder ----

        private static string SessionsFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("FUSION_SESSIONS_DIR");
                return string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "fusion-sessions") : folder;
            }
        }

        private void UpdateSession()
        {
            SessionInfo.PlayerCount = otherPlayers + players.Count;
            WriteSessionFile();
        }

        internal void WriteSessionFile()
        {
            if (!IsRunning || GameMode != GameMode.Host)
            {
                return;
            }
            Directory.CreateDirectory(SessionsFolder);
            sessionFile = Path.Combine(SessionsFolder, Uri.EscapeDataString(SessionInfo.Name) + ".session");
            var temporary = sessionFile + "." + Environment.ProcessId + ".tmp";
            File.WriteAllLines(temporary, new[]
            {
                SessionInfo.Name,
                SessionInfo.PlayerCount.ToString(CultureInfo.InvariantCulture),
                SessionInfo.MaxPlayers.ToString(CultureInfo.InvariantCulture),
                SessionInfo.IsOpen.ToString(),
                Environment.ProcessId.ToString(CultureInfo.InvariantCulture)
            });
            File.Move(temporary, sessionFile, true);
        }

        // The sessions of running processes, by file name.
        private static List<SessionInfo> ReadSessions()
        {
            var sessions = new List<SessionInfo>();
            if (!Directory.Exists(SessionsFolder))
            {
                return sessions;
            }
            foreach (var path in Directory.GetFiles(SessionsFolder, "*.session").OrderBy(p => p, StringComparer.Ordinal))
            {
                string[] lines;
                try
                {
                    lines = File.ReadAllLines(path);
                }
                catch (IOException)
                {
                    continue;
                }
                if (lines.Length < 5)
                {
                    continue;
                }
                if (!ProcessIsRunning(int.Parse(lines[4], CultureInfo.InvariantCulture)))
                {
                    File.Delete(path);
                    continue;
                }
                sessions.Add(new SessionInfo
                {
                    Name = lines[0],
                    PlayerCount = int.Parse(lines[1], CultureInfo.InvariantCulture),
                    MaxPlayers = int.Parse(lines[2], CultureInfo.InvariantCulture),
                    IsOpen = bool.Parse(lines[3])
                });
            }
            return sessions;
        }

        private static bool ProcessIsRunning(int id)
        {
            try
            {
                return !Process.GetProcessById(id).HasExited;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }

        private void PollLobby()
        {
            var sessions = ReadSessions();
            var state = string.Join("\n", sessions.Select(s => $"{s.Name}|{s.PlayerCount}|{s.MaxPlayers}|{s.IsOpen}"));
            if (state == lobbyState)
            {
                return;
            }
            lobbyState = state;
            foreach (var callback in callbacks.ToArray())
            {
                Safe(() => callback.OnSessionListUpdated(this, sessions));
            }
        }
    }
}

// Stand-in for Photon Fusion 1.x (Fusion namespace): network components, [Networked] change tracking, hitboxes and the prefab table.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Fusion
{
    public abstract class SimulationBehaviour : MonoBehaviour
    {
        internal bool Attached;

        public NetworkRunner Runner { get; internal set; }

        public virtual void FixedUpdateNetwork()
        {
        }

        public virtual void Render()
        {
        }
    }

    public abstract class NetworkBehaviour : SimulationBehaviour
    {
        internal object[] Snapshot;

        public NetworkObject Object { get; internal set; }

        public virtual void Spawned()
        {
        }

        public virtual void Despawned(NetworkRunner runner, bool hasState)
        {
        }
    }

    public class NetworkObject : MonoBehaviour
    {
        internal bool Attached;
        internal bool IsSceneObject;
        internal bool FromPool;
        internal List<SimulationBehaviour> Behaviours = new List<SimulationBehaviour>();

        public NetworkRunner Runner { get; internal set; }
        public PlayerRef InputAuthority { get; internal set; }
    }

    public class NetworkRigidbody : NetworkBehaviour
    {
        public void TeleportToPosition(Vector3 position)
        {
            transform.position = position;
            var body = GetComponent<Rigidbody>();
            if (body != null)
            {
                body.position = position;
            }
        }
    }

    // A box (BoxExtents = half size) around the object's position, found by Runner.LagCompensation.
    public class Hitbox : MonoBehaviour
    {
        /// <summary>
        /// Only a box centred on the transform is modelled here, while Fusion's Hitbox can also be
        /// a sphere and carry an offset.
        /// </summary>
        public Vector3 BoxExtents = new Vector3(0.5f, 0.5f, 0.5f);
    }

    // Runner.LagCompensation: queries against the current hitboxes (no history is kept).
    public class HitboxManager
    {
        /// <summary>
        /// Orientation, player and options are ignored here: the query box stays axis-aligned and
        /// tests current positions, while Fusion rotates the box and tests where hitboxes were in
        /// that player's view.
        /// </summary>
        public int OverlapBox(Vector3 center, Vector3 extents, Quaternion orientation, PlayerRef player, List<LagCompensatedHit> hits, int layerMask = -1, HitOptions options = HitOptions.None)
        {
            return Query(hits, layerMask, (c, e) =>
                Mathf.Abs(c.x - center.x) <= e.x + Mathf.Abs(extents.x) &&
                Mathf.Abs(c.y - center.y) <= e.y + Mathf.Abs(extents.y) &&
                Mathf.Abs(c.z - center.z) <= e.z + Mathf.Abs(extents.z));
        }

        public int OverlapSphere(Vector3 origin, float radius, PlayerRef player, List<LagCompensatedHit> hits, int layerMask = -1, HitOptions options = HitOptions.None)
        {
            return Query(hits, layerMask, (c, e) =>
            {
                var closest = new Vector3(
                    Mathf.Clamp(origin.x, c.x - e.x, c.x + e.x),
                    Mathf.Clamp(origin.y, c.y - e.y, c.y + e.y),
                    Mathf.Clamp(origin.z, c.z - e.z, c.z + e.z));
                return (closest - origin).sqrMagnitude <= radius * radius;
            });
        }

        private static int Query(List<LagCompensatedHit> hits, int layerMask, Func<Vector3, Vector3, bool> meets)
        {
            hits.Clear();
            // Every active, enabled Hitbox is tested here, while Fusion only tests hitboxes
            // registered under a HitboxRoot.
            foreach (var hitbox in UnityEngine.Object.FindObjectsOfType<Hitbox>())
            {
                if (!hitbox.enabled || (layerMask & (1 << hitbox.gameObject.layer)) == 0)
                {
                    continue;
                }
                var e = hitbox.BoxExtents;
                if (meets(hitbox.transform.position, new Vector3(Mathf.Abs(e.x), Mathf.Abs(e.y), Mathf.Abs(e.z))))
                {
                    hits.Add(new LagCompensatedHit { Hitbox = hitbox, GameObject = hitbox.gameObject });
                }
            }
            return hits.Count;
        }
    }

    // The project's prefab list; the host sets Global (Fusion loads it from Resources).
    public class NetworkProjectConfigAsset : ScriptableObject
    {
        public static NetworkProjectConfigAsset Global { get; set; }

        public List<NetworkPrefabSourceUnity> Prefabs = new List<NetworkPrefabSourceUnity>();

        internal static int IndexOf(Predicate<NetworkPrefabSourceUnity> match)
        {
            return Global == null ? -1 : Global.Prefabs.FindIndex(match);
        }
    }

    public class NetworkPrefabSourceUnity
    {
        public string name;
        public NetworkObjectGuid AssetGuid;
        public NetworkObject Prefab;
    }

    public class NetworkProjectConfig
    {
        public static NetworkProjectConfig Global { get; } = new NetworkProjectConfig();

        public NetworkPrefabTable PrefabTable { get; } = new NetworkPrefabTable();
    }

    public class NetworkPrefabTable
    {
        public bool TryGetPrefab(NetworkPrefabId id, out NetworkObject prefab)
        {
            var prefabs = NetworkProjectConfigAsset.Global?.Prefabs;
            prefab = prefabs != null && id.Index >= 0 && id.Index < prefabs.Count ? prefabs[id.Index].Prefab : null;
            return prefab != null;
        }
    }

    public struct Changed<T> where T : NetworkBehaviour
    {
        private readonly NetworkedChange change;

        internal Changed(T behaviour, NetworkedChange change)
        {
            Behaviour = behaviour;
            this.change = change;
        }

        public T Behaviour { get; }

        public void LoadOld()
        {
            change.Load(true);
        }

        public void LoadNew()
        {
            change.Load(false);
        }
    }

    internal sealed class NetworkedChange
    {
        internal NetworkBehaviour Behaviour;
        internal object[] Old;
        internal object[] New;
        internal bool OldLoaded;

        internal void Load(bool old)
        {
            Networked.Write(Behaviour, old ? Old : New);
            OldLoaded = old;
        }
    }

    // The [Networked] properties of behaviour types: snapshots, reset to a fresh instance's values, OnChanged calls.
    internal static class Networked
    {
        private sealed class Property
        {
            internal PropertyInfo Info;
            internal MethodInfo OnChanged;
        }

        private static readonly Dictionary<Type, Property[]> properties = new Dictionary<Type, Property[]>();
        private static readonly Dictionary<Type, object[]> freshValues = new Dictionary<Type, object[]>();

        private static Property[] Of(Type type)
        {
            if (properties.TryGetValue(type, out var found))
            {
                return found;
            }
            var list = new List<Property>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && t != typeof(NetworkBehaviour); t = t.BaseType)
            {
                foreach (var info in t.GetProperties(flags))
                {
                    var attribute = info.GetCustomAttribute<NetworkedAttribute>();
                    if (attribute != null)
                    {
                        list.Add(new Property { Info = info, OnChanged = FindHandler(t, attribute.OnChanged) });
                    }
                }
            }
            return properties[type] = list.ToArray();
        }

        private static MethodInfo FindHandler(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; name != null && t != null; t = t.BaseType)
            {
                var method = t.GetMethod(name, flags);
                if (method != null)
                {
                    return method;
                }
            }
            return null;
        }

        private static object[] Read(NetworkBehaviour behaviour)
        {
            var props = Of(behaviour.GetType());
            var values = new object[props.Length];
            for (int i = 0; i < props.Length; i++)
            {
                values[i] = props[i].Info.GetValue(behaviour);
            }
            return values;
        }

        internal static void Write(NetworkBehaviour behaviour, object[] values)
        {
            var props = Of(behaviour.GetType());
            for (int i = 0; i < props.Length; i++)
            {
                props[i].Info.SetValue(behaviour, values[i]);
            }
        }

        internal static void ResetToFresh(NetworkBehaviour behaviour)
        {
            var type = behaviour.GetType();
            if (!freshValues.TryGetValue(type, out var values))
            {
                values = freshValues[type] = Read((NetworkBehaviour)Activator.CreateInstance(type));
            }
            Write(behaviour, values);
        }

        internal static void TakeSnapshot(NetworkBehaviour behaviour)
        {
            behaviour.Snapshot = Read(behaviour);
        }

        internal static void CheckChanges(NetworkBehaviour behaviour)
        {
            var props = Of(behaviour.GetType());
            if (props.Length == 0 || behaviour.Snapshot == null)
            {
                return;
            }
            var now = Read(behaviour);
            var old = behaviour.Snapshot;
            behaviour.Snapshot = now;
            NetworkedChange change = null;
            for (int i = 0; i < props.Length; i++)
            {
                if (props[i].OnChanged == null || Equals(old[i], now[i]))
                {
                    continue;
                }
                change ??= new NetworkedChange { Behaviour = behaviour, Old = old, New = now };
                change.OldLoaded = false;
                var changedType = props[i].OnChanged.GetParameters()[0].ParameterType;
                var changed = Activator.CreateInstance(changedType, BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { behaviour, change }, null);
                NetworkRunner.Safe(() => props[i].OnChanged.Invoke(null, new[] { changed }));
                if (change.OldLoaded)
                {
                    Write(behaviour, now);
                }
            }
        }
    }
}

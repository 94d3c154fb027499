/*
 * Serves as the runner's object pool. Instances are grouped by their prefab, and a spawn reuses an
 * inactive instance of that prefab or instantiates a new one. A despawn only deactivates the
 * object so it can be handed out again.
 */
using System.Collections.Generic;
using Fusion;
using UnityEngine;

/// <summary>
/// The runner's object pool: despawned network objects are kept inactive and handed out again.
/// </summary>
public class ObjectPoolingManager : MonoBehaviour, INetworkObjectPool
{
    private Dictionary<NetworkObject, List<NetworkObject>> pooledInstances = new Dictionary<NetworkObject, List<NetworkObject>>();

    public NetworkObject AcquireInstance(NetworkRunner runner, NetworkPrefabInfo info)
    {
        NetworkProjectConfig.Global.PrefabTable.TryGetPrefab(info.Prefab, out NetworkObject prefab);
        if (!pooledInstances.TryGetValue(prefab, out var instances))
        {
            instances = new List<NetworkObject>();
            pooledInstances.Add(prefab, instances);
        }

        // Null entries are skipped, so a pooled object destroyed elsewhere is passed over and not
        // reused.
        var instance = instances.Find(item => item != null && !item.gameObject.activeSelf);
        if (instance == null)
        {
            instance = Instantiate(prefab);
            instances.Add(instance);
        }
        instance.gameObject.SetActive(true);
        return instance;
    }

    public void ReleaseInstance(NetworkRunner runner, NetworkObject instance, bool isSceneObject)
    {
        instance.gameObject.SetActive(false);
    }

    public void RemoveNetworkObjectFromDic(NetworkObject networkObject)
    {
        // Drops the object from every prefab's list, so a destroyed instance is no longer tracked.
        foreach (var instances in pooledInstances.Values)
        {
            instances.Remove(networkObject);
        }
    }
}

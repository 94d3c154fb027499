/*
 * Builds three lookup tables, for left actions, right actions and avatars, that translate fixed
 * string ids into network prefab references. Start walks the project's prefab table once. For each
 * prefab whose name it recognises, it stores a reference built from that prefab's asset GUID under
 * the id fixed for that name. The three Get methods then answer lookups by id, returning Empty
 * with a warning for an unknown id; every id misses that way before Start has run.
 */
using UnityEngine;
using System.Collections.Generic;
using Fusion;
using Sirenix.OdinInspector;

/// <summary>
/// Odin's SerializedMonoBehaviour lets these public dictionaries be serialized and edited in the
/// inspector, and any entries stored there are still present when Start adds its own.
/// </summary>
public class ItemList : SerializedMonoBehaviour
{
    [SerializeField]
    private NetworkProjectConfigAsset networkProjectConfigAsset;

    /// <summary>
    /// Keys are the id strings assigned in Start, and values are references rebuilt from asset GUID
    /// strings.
    /// </summary>
    public Dictionary<string, NetworkPrefabRef> leftActionDic = new Dictionary<string, NetworkPrefabRef>();
    public Dictionary<string, NetworkPrefabRef> rightActionDic = new Dictionary<string, NetworkPrefabRef>();
    public Dictionary<string, NetworkPrefabRef> avatarDic = new Dictionary<string, NetworkPrefabRef>();

    private void Start()
    {
        // Dictionary.Add throws on a repeated key. So if two project prefabs share a recognised
        // name, or an id is already present from serialized data, Start stops with an
        // ArgumentException and later prefabs stay unregistered.
        foreach (var prefabRef in networkProjectConfigAsset.Prefabs)
        {
            switch (prefabRef.name)
            {
                // Each case maps one prefab name to one fixed id; the swords, guns and dagger all
                // go to the left-action table.
                case "ShortSwordD":
                    leftActionDic.Add("665290646fc71623db911946", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "ShortSwordC":
                    leftActionDic.Add("665290746fc71623db911969", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "ShortSwordB":
                    leftActionDic.Add("665290826fc71623db91198c", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "HandgunC":
                    leftActionDic.Add("665289ec6fc71623db9112e5", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "HandgunB":
                    leftActionDic.Add("66528bbc6fc71623db911518", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "AssaultRifleD":
                    leftActionDic.Add("66528ede6fc71623db9117a2", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "AssaultRifleC":
                    leftActionDic.Add("66528efe6fc71623db9117e7", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "AssaultRifleB":
                    leftActionDic.Add("66528f166fc71623db91180d", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "ShotgunD":
                    leftActionDic.Add("66528f886fc71623db911830", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "ShotgunC":
                    leftActionDic.Add("66528fab6fc71623db911875", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "ShotgunB":
                    leftActionDic.Add("66528fbb6fc71623db911898", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "SniperRifleD":
                    leftActionDic.Add("665290076fc71623db9118bb", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "SniperRifleC":
                    leftActionDic.Add("665290136fc71623db9118de", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "SniperRifleB":
                    leftActionDic.Add("6652901f6fc71623db911901", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "SubmachinegunD":
                    leftActionDic.Add("66528d946fc71623db9115bb", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "SubmachinegunC":
                    leftActionDic.Add("66528e626fc71623db91173a", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "SubmachinegunB":
                    leftActionDic.Add("66528e716fc71623db91175d", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "AssassinDagger":
                    leftActionDic.Add("6652913e6fc71623db9119da", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                // Block, Claymore, FloatingCrate and PoisonGrenade fill the right-action table.
                case "Block":
                    rightActionDic.Add("665293e46fc71623db911b4c", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "Claymore":
                    rightActionDic.Add("6652961b6fc71623db911d79", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "FloatingCrate":
                    rightActionDic.Add("665294736fc71623db911bd7", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "PoisonGrenade":
                    rightActionDic.Add("6652933f6fc71623db911a88", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                // These four names fill the avatar table.
                case "jt-g01":
                    avatarDic.Add("667cceb56fc71623db996e49", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "TOMATOO":
                    avatarDic.Add("667cce596fc71623db996dac", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "Mela-Suke":
                    avatarDic.Add("667ccf236fc71623db996f51", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                case "Mela-Kawa":
                    avatarDic.Add("667ccf506fc71623db996f74", new NetworkPrefabRef(prefabRef.AssetGuid.ToString()));
                    break;
                // Unrecognised prefab names are skipped rather than treated as errors.
                default:
                    break;
            }
        }
    }

    public NetworkPrefabRef GetLeftAction(string collectionId)
    {
        // The lookup uses the default ordinal string comparer, so an id that differs only in
        // letter case misses and returns Empty.
        if (leftActionDic.ContainsKey(collectionId))
        {
            return leftActionDic[collectionId];
        }
        Debug.LogWarning("Item not found for collectionId: " + collectionId);
        return NetworkPrefabRef.Empty;
    }

    public NetworkPrefabRef GetRightAction(string collectionId)
    {
        // This is the same exact-match lookup, against the right-action table.
        if (rightActionDic.ContainsKey(collectionId))
        {
            return rightActionDic[collectionId];
        }
        Debug.LogWarning("Item not found for collectionId: " + collectionId);
        return NetworkPrefabRef.Empty;
    }

    public NetworkPrefabRef GetAvatar(string collectionId)
    {
        // This is the same exact-match lookup, against the avatar table.
        if (avatarDic.ContainsKey(collectionId))
        {
            return avatarDic[collectionId];
        }
        Debug.LogWarning("Item not found for collectionId: " + collectionId);
        return NetworkPrefabRef.Empty;
    }
}

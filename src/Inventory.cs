/*
 * Holds the player's selectable characters, the left and right action prefabs they own, and the
 * one equipped of each, all as network prefab references. Awake seeds characters from the
 * project's prefab table and picks a default. The Add methods register further items under a
 * display name. The Equip methods turn a name back into a reference and accept it only if the
 * matching list holds it. Names map to references through prefabRefsByName, while GetPrefabName
 * goes the other way by scanning the project's prefab table.
 */
using Fusion;
using System.Collections.Generic;
using UnityEngine;

public class Inventory : MonoBehaviour
{
    [SerializeField]
    public NetworkProjectConfigAsset networkProjectConfigAsset;
    [SerializeField]
    private List<NetworkPrefabRef> leftActions = new List<NetworkPrefabRef>();

    [SerializeField]
    private List<NetworkPrefabRef> rightActions = new List<NetworkPrefabRef>();

    [SerializeField]
    private List<NetworkPrefabRef> playerPrefabs = new List<NetworkPrefabRef>();

    [SerializeField]
    public NetworkPrefabRef equipLeftAction = NetworkPrefabRef.Empty;

    [SerializeField]
    public NetworkPrefabRef equipRightAction = NetworkPrefabRef.Empty;

    [SerializeField]
    public NetworkPrefabRef selectedCharacter = NetworkPrefabRef.Empty;

    [SerializeField]
    private bool isTestMode;
    /// <summary>
    /// This name-to-reference lookup is shared by all three item kinds, and the first reference
    /// registered under a name keeps it.
    /// </summary>
    private Dictionary<string, NetworkPrefabRef> prefabRefsByName = new Dictionary<string, NetworkPrefabRef>();

    void Awake()
    {
        foreach (var prefabRef in networkProjectConfigAsset.Prefabs)
        {
            // Only these three prefab names are seeded as characters, and each reference is
            // rebuilt from the asset GUID string.
            if (prefabRef.name == "Fox" || prefabRef.name == "Dog" || prefabRef.name == "Frog")
            {
                NetworkPrefabRef newPrefabRef = new NetworkPrefabRef(prefabRef.AssetGuid.ToString());
                playerPrefabs.Add(newPrefabRef);
                prefabRefsByName[prefabRef.name] = newPrefabRef;
            }
        }
        // A character set in the inspector is kept. Otherwise Fox wins if it was seeded, else the
        // first seeded character; with nothing seeded, the selection stays Empty.
        if (selectedCharacter == NetworkPrefabRef.Empty && playerPrefabs.Count > 0)
        {
            if (prefabRefsByName.ContainsKey("Fox"))
            {
                selectedCharacter = prefabRefsByName["Fox"];
            }
            else
            {
                selectedCharacter = playerPrefabs[0];
            }
        }
        SetTestMode();
    }

    void SetTestMode()
    {
        // Outside test mode, equipped actions set in the inspector are discarded, so play starts
        // with nothing equipped.
        if (!isTestMode)
        {
            equipLeftAction = NetworkPrefabRef.Empty;
            equipRightAction = NetworkPrefabRef.Empty;
        }
    }

    public string GetPlayerPrefabName()
    {
        return GetPrefabName(selectedCharacter);
    }

    public void AddLeftActions(NetworkPrefabRef item, string itemName)
    {
        // Duplicate references are ignored. A name that is already mapped keeps its earlier
        // reference, even when this item is new to the list.
        if (!leftActions.Contains(item))
        {
            leftActions.Add(item);
            if (!prefabRefsByName.ContainsKey(itemName))
            {
                prefabRefsByName[itemName] = item;
            }
            Debug.Log("Added to prefabRefsByName: " + itemName + " with NetworkPrefabRef: " + item.ToString());
        }
    }

    public void AddRightActions(NetworkPrefabRef item, string itemName)
    {
        if (!rightActions.Contains(item))
        {
            rightActions.Add(item);
            if (!prefabRefsByName.ContainsKey(itemName))
            {
                prefabRefsByName[itemName] = item;
            }
            Debug.Log("Added to prefabRefsByName: " + itemName + " with NetworkPrefabRef: " + item.ToString());
        }
    }

    public void AddAvatars(NetworkPrefabRef item, string itemName)
    {
        Debug.Log("AddAvatars Start");
        if (!playerPrefabs.Contains(item))
        {
            Debug.Log("Adding avatar: " + itemName + " with NetworkPrefabRef: " + item.ToString());

            playerPrefabs.Add(item);
            if (!prefabRefsByName.ContainsKey(itemName))
            {
                prefabRefsByName[itemName] = item;
            }
            Debug.Log("Added to prefabRefsByName: " + itemName + " with NetworkPrefabRef: " + item.ToString());
        }
    }

    public List<string> GetPlayerPrefabs()
    {
        // Names come from GetPrefabName, so a reference that is absent from the project's prefab
        // table yields a null entry.
        return playerPrefabs.ConvertAll(prefab => GetPrefabName(prefab));
    }

    public void RemoveInvalidLeftActions()
    {
        leftActions.RemoveAll(action => action == NetworkPrefabRef.Empty);
    }

    public void RemoveInvalidRightActions()
    {
        rightActions.RemoveAll(action => action == NetworkPrefabRef.Empty);
    }

    public void RemoveInvalidAvatars()
    {
        playerPrefabs.RemoveAll(avatar => avatar == NetworkPrefabRef.Empty);
    }

    public NetworkPrefabRef GetPrefabRefByName(string name)
    {
        if (prefabRefsByName.ContainsKey(name))
        {
            return prefabRefsByName[name];
        }
        Debug.LogWarning("PrefabRef not found for name: " + name);
        return NetworkPrefabRef.Empty;
    }

    public string GetPrefabName(NetworkPrefabRef prefabRef)
    {
        foreach (var prefab in networkProjectConfigAsset.Prefabs)
        {
            // The match compares the string forms of the asset GUID and the reference, and the
            // scan is linear in the number of project prefabs.
            if (prefab.AssetGuid.ToString() == prefabRef.ToString())
            {
                return prefab.name;
            }
        }
        // Null is returned when no project prefab matches.
        return null;
    }

    public void EquipLeftAction(string buttonText)
    {
        // An unknown name logs a warning here and again below, and it leaves the equipped action
        // unchanged.
        NetworkPrefabRef actionRef = GetPrefabRefByName(buttonText);
        // A name mapped from another list, such as an avatar, fails the Contains check, so only
        // registered left actions can be equipped here.
        if (actionRef != NetworkPrefabRef.Empty && leftActions.Contains(actionRef))
        {
            equipLeftAction = actionRef;
            Debug.Log("Equipped left action: " + buttonText);
        }
        else
        {
            Debug.LogWarning("Prefab not found for buttonText: " + buttonText + " or not in leftActions");
        }
    }

    public void EquipRightAction(string buttonText)
    {
        NetworkPrefabRef actionRef = GetPrefabRefByName(buttonText);
        if (actionRef != NetworkPrefabRef.Empty && rightActions.Contains(actionRef))
        {
            equipRightAction = actionRef;
            Debug.Log("Equipped right action: " + buttonText);
        }
        else
        {
            Debug.LogWarning("Prefab not found for buttonText: " + buttonText + " or not in rightActions");
        }
    }

    public List<NetworkPrefabRef> GetLeftActions()
    {
        // This returns the live list, so changes made by the caller alter the inventory directly.
        return leftActions;
    }

    public List<NetworkPrefabRef> GetRightActions()
    {
        return rightActions;
    }

    public NetworkPrefabRef GetPlayerPrefab()
    {
        return selectedCharacter;
    }
}

using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using AssetLayer.SDK;
using AssetLayer.SDK.Collections;
using AssetLayer.SDK.Assets;
using AssetLayer.SDK.Users;
using AssetLayer.Unity;
using Fusion;
using UnityEngine;
using System;

/// <summary>
/// Loads the current user's AssetLayer assets into the Inventory and looks up collection details.
/// Each load fetches the asset list again on its own.
/// </summary>
public class UserAssetManager : MonoBehaviour
{
    private ApiManager apiManager;

    [SerializeField] private ItemList itemList;
    [SerializeField] private Inventory inventory;
    public string LeftActionSlotId = "YOUR_LEFT_ACTION_SLOT_ID";
    public string RightActionSlotId = "YOUR_RIGHT_ACTION_SLOT_ID";

    private AssetLayer.SDK.Users.User player;

    private string attachDetachWalletUserId = "YOUR_WALLET_USER_ID";

    private async void Start()
    {
        // Instantiate the AssetLayerSDK object
        apiManager = new ApiManager();

        // The three loads run concurrently and can finish in any order; a failure in any of them is raised here.
        await Task.WhenAll(
            GetUserLeftActionAssets(),
            GetUserRightActionAssets(),
            GetUserAvatarAssets());
    }

    // Define the function to get user assets
    public async Task GetUserLeftActionAssets()
    {
        player = await GetPlayer();

        var assetsData = await AssetLayerSDK.Assets.User(new AssetUserProps());
        var assets = assetsData.Item1; // Assets
                                       // Iterate over the list of assets
        foreach (var asset in assets)
        {
            // Maps a collection to a left-action prefab. Only assets whose collection maps to one
            // are added, so another kind's name is never registered under Empty.
            NetworkPrefabRef actionRef = itemList.GetLeftAction(asset.collectionId);
            if (actionRef != NetworkPrefabRef.Empty)
            {
                inventory.AddLeftActions(actionRef, asset.collectionName);
                Debug.Log("Added item to inventory: " + asset.collectionName);
            }
        }
        inventory.RemoveInvalidLeftActions();
        }

    public async Task GetUserRightActionAssets()
    {
        player = await GetPlayer();

        var assetsData = await AssetLayerSDK.Assets.User(new AssetUserProps());
        var assets = assetsData.Item1; // Assets
                                       // Iterate over the list of assets
        foreach (var asset in assets)
        {
            // Same as the left actions: only assets that map to a right action are added.
            NetworkPrefabRef actionRef = itemList.GetRightAction(asset.collectionId);
            if (actionRef != NetworkPrefabRef.Empty)
            {
                inventory.AddRightActions(actionRef, asset.collectionName);
                Debug.Log("Added item to inventory: " + asset.collectionName);
            }
        }
        inventory.RemoveInvalidRightActions();
    }

    public async Task GetUserAvatarAssets()
    {
        player = await GetPlayer();

        var assetsData = await AssetLayerSDK.Assets.User(new AssetUserProps());
        var assets = assetsData.Item1; // Assets

        foreach (var asset in assets)
        {
            NetworkPrefabRef avatarRef = itemList.GetAvatar(asset.collectionId);
            // Only assets whose collection maps to an avatar prefab are added.
            if (avatarRef != NetworkPrefabRef.Empty)
            {
                inventory.AddAvatars(avatarRef, asset.collectionName);
                Debug.Log("Added item to inventory: " + asset.collectionName);
            }
            else
            {
                Debug.LogWarning("Item not found for collection: " + asset.collectionName);
            }
        }
        // CharacterSelect reads the avatar list in its own Start, which can run before this await
        // completes. Its names are rebuilt here once the avatars are in.
        inventory.RemoveInvalidAvatars();
        // Find the CharacterSelect object in the scene
        CharacterSelect characterSelect = FindObjectOfType<CharacterSelect>();
        if (characterSelect != null)
        {
            // Initialize character visuals
            characterSelect.InitializeCharacterSelectVisual();

            characterSelect.RemoveInvalidCharacterName();
        }
    }


    /// <summary>
    /// Returns the info for the first owned asset whose collection name matches, or null when none
    /// matches. Nothing is requested for assets that don't match.
    /// </summary>
    public async Task<Collection> GetCollectionInfoByName(string collectionName)
    {
        // Fetch user's collectionName
        var assetsData = await AssetLayerSDK.Assets.User(new AssetUserProps());
        var assets = assetsData.Item1; // Assets

        // Find the asset by collectionName
        foreach (var asset in assets)
        {
            if (asset.collectionName == collectionName)
            {
                // Only the first entry of the response is returned.
                var collectionInfoList = await apiManager.GetCollectionInfo(new List<string> { asset.collectionId });
                return collectionInfoList[0];
            }
        }

        Debug.LogWarning("Collection info not found for: " + collectionName);
        return null;
    }

    public async Task<List<Collection>> GetCollectionInfoById(string collectionId)
    {
        var collectionInfoList = await apiManager.GetCollectionInfo(new List<string> { collectionId });
        return collectionInfoList;
    }

    /// <summary>
    /// Builds one entry per distinct collection name. It makes one request per asset, so ten assets
    /// from two collections cost ten requests and give two entries.
    /// </summary>
    public async Task<List<Collection>> GetCollectionInfo()
    {
        // Fetch user's assets
        var assetsData = await AssetLayerSDK.Assets.User(new AssetUserProps());
        List<Asset> userAssets = assetsData.Item1; // Assets

        // Create a list to store collection names and full collection info
        List<Collection> collectionInfoList = new List<Collection>();

        // Find the asset by collectionName
        foreach (var asset in userAssets)
        {
            // A null entry in the asset list makes the whole call return null, not a partial list.
            if (asset != null)
            {
                var info = await apiManager.GetCollectionInfo(new List<string> { asset.collectionId });

                foreach (var collectionInfo in info)
                {
                    if (!collectionInfoList.Exists(c => c.collectionName == collectionInfo.collectionName))
                    {
                        collectionInfoList.Add(collectionInfo);
                    }
                }
            }
            else
            {
                Debug.LogWarning("Item not found for collectionId: " + asset?.collectionName);
                return null;
            }
        }

        return collectionInfoList;
    }


    public async Task<Asset> GetAssetInfo(string assetId)
    {
        // Get the asset by the assetId
        var soulmateLootInfo = await AssetLayerSDK.Assets.Info(new AssetInfoProps { assetId = assetId });
        var assetsInfo = soulmateLootInfo.Item1; // Assets

        return assetsInfo;
    }

    /// <summary>
    /// Sends one randomly chosen asset from the attachDetachWalletUserId wallet to the current
    /// user's handle. Returns null when there are no assets, no receiver, no send result, or an
    /// exception.
    /// </summary>
    public async Task<SendAssetResponseBody> SendRandomAsset()
    {
        Debug.Log("SendRandomAsset started.");

        // Fetch user's assets
        var assets = await AssetLayerSDK.Assets.GetUserAssets(new GetUserAssetsBaseProps { walletUserId = attachDetachWalletUserId });
        if (assets == null || assets.Count == 0)
        {
            Debug.LogWarning("No assets found for user: " + attachDetachWalletUserId);
            return null;
        }

        // Get the receiver player
        var receiverPlayer = await GetPlayer();
        if (receiverPlayer == null)
        {
            Debug.LogWarning("Failed to get receiver player.");
            return null;
        }

        Debug.Log("Receiver: " + receiverPlayer.handle);

        try
        {
            // Select a random asset and send it
            string randomAssetId = assets[UnityEngine.Random.Range(0, assets.Count)].assetId;
            Debug.Log("Random asset ID selected: " + randomAssetId);

            var randomSendingAsset = await AssetLayerSDK.Assets.SendAsset(new SendAssetProps
            {
                assetId = randomAssetId,
                walletUserId = attachDetachWalletUserId,
                receiver = receiverPlayer.handle
            });

            if (randomSendingAsset == null)
            {
                Debug.LogWarning("Failed to send asset.");
                return null;
            }

            Debug.Log("Sent random asset: " + randomSendingAsset.assetId);

            // Info is looked up after the send. The asset has already been sent, so a missing info
            // is only logged and the send result is still returned.
            var soulmateLootInfo = await AssetLayerSDK.Assets.Info(new AssetInfoProps { assetId = randomAssetId });
            if (soulmateLootInfo.Item1 == null)
            {
                Debug.LogWarning("Failed to get asset info for asset ID: " + randomAssetId);
            }
            else
            {
                // Log the collection name
                Debug.Log("Send Asset: " + soulmateLootInfo.Item1.collectionName);
            }
            return randomSendingAsset;
        }
        catch (Exception ex)
        {
            Debug.LogError("An error occurred in SendRandomAsset: " + ex.Message);
            Debug.LogError("Stack Trace: " + ex.StackTrace);
            return null;
        }
    }


    public async Task<AssetLayer.SDK.Users.User> GetPlayer()
    {
        return await AssetLayerSDK.Users.GetUser();
    }
}

// Stand-in for the AssetLayer SDK: assets, the requests about them and the asset calls (owned assets, info, a wallet's assets, sending).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AssetLayer.SDK.Assets
{
    public class Asset
    {
        public string assetId;
        public string collectionId;
        public string collectionName;
    }

    public class AssetUserProps
    {
    }

    public class AssetInfoProps
    {
        public string assetId;
    }

    public class GetUserAssetsBaseProps
    {
        public string walletUserId;
    }

    public class SendAssetProps
    {
        public string assetId;
        public string walletUserId;
        public string receiver;
    }

    public class SendAssetResponseBody
    {
        public string assetId;
    }

    public class AssetService
    {
        // The signed-in user's assets.
        public Task<ValueTuple<List<Asset>>> User(AssetUserProps props)
        {
            AssetLayerData data = AssetLayerData.Get();
            return Task.FromResult(ValueTuple.Create(data.AssetsOf(data.signedInUserId)));
        }

        // The asset with props.assetId, or null when the id is unknown.
        public Task<ValueTuple<Asset>> Info(AssetInfoProps props)
        {
            Asset asset = AssetLayerData.Copy(AssetLayerData.Get().FindAsset(props.assetId));
            return Task.FromResult(ValueTuple.Create(asset));
        }

        // The assets held by the wallet user props.walletUserId (empty when none).
        public Task<List<Asset>> GetUserAssets(GetUserAssetsBaseProps props)
        {
            return Task.FromResult(AssetLayerData.Get().AssetsOf(props.walletUserId));
        }

        // Moves the asset from walletUserId to the user with the receiver handle; null when the
        // wallet doesn't hold the asset or no user has that handle.
        public Task<SendAssetResponseBody> SendAsset(SendAssetProps props)
        {
            AssetLayerData data = AssetLayerData.Get();
            Asset asset = data.FindAsset(props.assetId);
            Users.User receiver = data.FindUserByHandle(props.receiver);
            if (asset == null || receiver == null || data.ownerByAssetId[asset.assetId] != props.walletUserId)
            {
                return Task.FromResult<SendAssetResponseBody>(null);
            }
            data.ownerByAssetId[asset.assetId] = receiver.userId;
            return Task.FromResult(new SendAssetResponseBody { assetId = asset.assetId });
        }
    }
}

// Stand-in for the AssetLayer SDK: the SDK entry point and the service's users, wallets, assets and collections, held in memory from a JSON data file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using AssetLayer.SDK.Assets;
using AssetLayer.SDK.Collections;
using AssetLayer.SDK.Users;

namespace AssetLayer.SDK
{
    public static class AssetLayerSDK
    {
        public static readonly AssetService Assets = new AssetService();
        public static readonly UserService Users = new UserService();

        // Drops the loaded data; the next call reloads it from the settings ASSETLAYER_DATA and ASSETLAYER_USER.
        public static void Reset()
        {
            AssetLayerData.Reset();
        }
    }

    // The service's state, loaded once per process (or after Reset) from ASSETLAYER_DATA,
    // default assetlayer/sample.json beside the program. Changes last for the process only.
    internal class AssetLayerData
    {
        private static readonly object gate = new object();
        private static AssetLayerData current;

        public string signedInUserId;
        public readonly List<User> users = new List<User>();
        public readonly List<Collection> collections = new List<Collection>();
        public readonly List<Asset> assets = new List<Asset>();
        public readonly Dictionary<string, string> ownerByAssetId = new Dictionary<string, string>();

        public static AssetLayerData Get()
        {
            lock (gate)
            {
                if (current == null)
                {
                    current = Load();
                }
                return current;
            }
        }

        public static void Reset()
        {
            lock (gate)
            {
                current = null;
            }
        }

        private static AssetLayerData Load()
        {
            string path = Environment.GetEnvironmentVariable("ASSETLAYER_DATA");
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(AppContext.BaseDirectory, "assetlayer", "sample.json");
            }
            path = Path.GetFullPath(path);
            string folder = Path.GetDirectoryName(path);

            AssetLayerData data = new AssetLayerData();
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(path)))
            {
                JsonElement root = document.RootElement;
                data.signedInUserId = Environment.GetEnvironmentVariable("ASSETLAYER_USER");
                if (string.IsNullOrEmpty(data.signedInUserId))
                {
                    data.signedInUserId = Text(root, "signedInUser");
                }
                foreach (JsonElement item in root.GetProperty("users").EnumerateArray())
                {
                    data.users.Add(new User { userId = Text(item, "userId"), handle = Text(item, "handle") });
                }
                foreach (JsonElement item in root.GetProperty("collections").EnumerateArray())
                {
                    data.collections.Add(new Collection
                    {
                        collectionId = Text(item, "collectionId"),
                        collectionName = Text(item, "collectionName"),
                        collectionImage = new Uri(Path.Combine(folder, Text(item, "image"))).AbsoluteUri
                    });
                }
                foreach (JsonElement item in root.GetProperty("assets").EnumerateArray())
                {
                    string collectionId = Text(item, "collectionId");
                    Collection collection = data.FindCollection(collectionId);
                    Asset asset = new Asset
                    {
                        assetId = Text(item, "assetId"),
                        collectionId = collectionId,
                        collectionName = collection != null ? collection.collectionName : null
                    };
                    data.assets.Add(asset);
                    data.ownerByAssetId[asset.assetId] = Text(item, "owner");
                }
            }
            return data;
        }

        private static string Text(JsonElement element, string name)
        {
            return element.TryGetProperty(name, out JsonElement value) ? value.GetString() : null;
        }

        public User FindUserById(string userId)
        {
            return users.Find(u => u.userId == userId);
        }

        public User FindUserByHandle(string handle)
        {
            return users.Find(u => u.handle == handle);
        }

        public Collection FindCollection(string collectionId)
        {
            return collections.Find(c => c.collectionId == collectionId);
        }

        public Asset FindAsset(string assetId)
        {
            return assets.Find(a => a.assetId == assetId);
        }

        public List<Asset> AssetsOf(string userId)
        {
            List<Asset> owned = new List<Asset>();
            foreach (Asset asset in assets)
            {
                if (userId != null && ownerByAssetId[asset.assetId] == userId)
                {
                    owned.Add(Copy(asset));
                }
            }
            return owned;
        }

        public static Asset Copy(Asset asset)
        {
            return asset == null ? null : new Asset { assetId = asset.assetId, collectionId = asset.collectionId, collectionName = asset.collectionName };
        }

        public static Collection Copy(Collection collection)
        {
            return new Collection { collectionId = collection.collectionId, collectionName = collection.collectionName, collectionImage = collection.collectionImage };
        }

        public static User Copy(User user)
        {
            return user == null ? null : new User { userId = user.userId, handle = user.handle };
        }
    }
}

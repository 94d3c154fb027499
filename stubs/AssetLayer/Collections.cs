// Stand-in for the AssetLayer SDK: collections, and the Unity package's ApiManager that looks them up.
using System.Collections.Generic;
using System.Threading.Tasks;
using AssetLayer.SDK;
using AssetLayer.SDK.Collections;

namespace AssetLayer.SDK.Collections
{
    public class Collection
    {
        public string collectionId;
        public string collectionName;
        public string collectionImage;
    }
}

namespace AssetLayer.Unity
{
    public class ApiManager
    {
        // The known collections among collectionIds, in the order asked; collectionImage is a file:// URL.
        public Task<List<Collection>> GetCollectionInfo(List<string> collectionIds)
        {
            AssetLayerData data = AssetLayerData.Get();
            List<Collection> found = new List<Collection>();
            foreach (string id in collectionIds)
            {
                Collection collection = data.FindCollection(id);
                if (collection != null)
                {
                    found.Add(AssetLayerData.Copy(collection));
                }
            }
            return Task.FromResult(found);
        }
    }
}

// Stand-in for the AssetLayer SDK: users and the signed-in user call.
using System.Threading.Tasks;

namespace AssetLayer.SDK.Users
{
    public class User
    {
        public string userId;
        public string handle;
    }

    public class UserService
    {
        // The signed-in user (ASSETLAYER_USER, else the data file's signedInUser); null when unknown.
        public Task<User> GetUser()
        {
            AssetLayerData data = AssetLayerData.Get();
            return Task.FromResult(AssetLayerData.Copy(data.FindUserById(data.signedInUserId)));
        }
    }
}

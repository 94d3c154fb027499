using Fusion;

public static class NetworkObjectExtensions
{
    /// <summary>
    /// True on the peer whose player has input authority over the object.
    /// </summary>
    public static bool IsLocalPlayer(this NetworkObject networkObject)
    {
        return networkObject.InputAuthority == networkObject.Runner.LocalPlayer;
    }
}

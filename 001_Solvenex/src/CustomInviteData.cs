namespace Solvenex
{
    /// <summary>
    /// An accepted Epic custom invite; Payload is the connect string the inviter sent
    /// (see SteamPlatform.InviteConnectString).
    /// </summary>
    public class CustomInviteData
    {
        public object Payload;
    }
}

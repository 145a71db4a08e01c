/*
 * Declares one call that returns a cloud token string.
 */
namespace DrareRix.Torritro.Internal.Launchers.Gameface
{
    public interface IGamefaceExtern
    {
        string GetCloudToken();
    }
}

/*
 * Implements IGamefaceExtern with GetCloudToken always returning an empty string.
 */
namespace DrareRix.Torritro.Internal.Launchers.Gameface
{
    internal class DummyGamefaceLauncher : IGamefaceExtern
    {
        public string GetCloudToken()
        {
            return string.Empty;
        }
    }
}

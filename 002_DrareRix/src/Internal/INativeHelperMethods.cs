/*
 * Declares string reads keyed by a session handle: an auth token, and the last highlight's URL and
 * id.
 */
namespace DrareRix.Internal
{
    public interface INativeHelperMethods
    {
        string GetAuthToken(Internal.TorritroHSession sessionHandle);

        string GetLastHighlightUrl(Internal.TorritroHSession sessionHandle);

        string GetLastHighlightId(Internal.TorritroHSession sessionHandle);
    }
}

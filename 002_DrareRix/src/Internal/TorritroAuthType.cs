/*
 * Selects the platform account type for auth details: Steam is 0 and Epic is 1.
 */
namespace DrareRix.Internal
{
    internal enum TorritroAuthType
    {
        Steam = 0,
        Epic = 1,
    }
}

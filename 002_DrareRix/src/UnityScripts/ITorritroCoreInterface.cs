/*
 * One object hands out the core library's name and each wrapper: logging, init, session, data
 * reader, data writer, gameplay session and room. Callers reach the native calls through it.
 */
namespace DrareRix.UnityScripts
{
    internal interface ITorritroCoreInterface
    {
        string GetCoreDllName();

        Internal.ITorritroLogWrapper GetTorritroLogWrapper();

        Internal.ITorritroInitWrapper GetTorritroInitWrapper();

        Internal.ITorritroSessionWrapper GetTorritroSessionWrapper();

        Internal.ITorritroDataReaderWrapper GetTorritroDataReaderWrapper();

        Internal.ITorritroDataWriterWrapper GetTorritroDataWriterWrapper();

        Internal.ITorritroGameplaySessionWrapper GetTorritroGameplaySessionWrapper();

        Internal.ITorritroRoomWrapper GetTorritroRoomWrapper();
    }
}

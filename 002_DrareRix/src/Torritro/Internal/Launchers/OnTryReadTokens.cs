/*
 * Try-style reader: reports success and returns tokens parsed from a command line.
 */
using DrareRix.Internal;

namespace DrareRix.Torritro.Internal.Launchers
{
    internal delegate bool OnTryReadTokens(string logPrefix, string commandLine, out TorritroTokens torritroTokens);
}

/*
 * Raised when a stream ends before a requested byte count arrives.
 */
using System.IO;

namespace FendaRo.VideoStream;

public class IncompleteReadException : IOException
{

}

/*
 * Groups the five settings sections into one serializable root; each section field is a plain
 * reference left null unless assigned.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace FendaRo.ComLib.Configuration
{
    [Serializable]
    public class VideoServiceConfiguration
    {
        public VideoCaptureSettings Video;
        public DirectorySettings Directory;
        public LogSettings Log;
        public NetworkSettings Network;
        public ApplicationSettings App;
    }
}

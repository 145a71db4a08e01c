/*
 * Issues session ids as random non-negative integers in text form; the id stays null until
 * StartNewSession is first called.
 */
using System;

namespace FendaRo
{
    public class RecordingSessionManager
    {
        public string RecordingSessionId { get; private set; }
        private Random Random { get; set; }

        public RecordingSessionManager()
        {
            Random = new Random();
        }

        public void StartNewSession()
        {
            RecordingSessionId = Random.Next(int.MaxValue).ToString();
        }
    }
}

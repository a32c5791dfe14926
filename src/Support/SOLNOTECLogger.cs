/*
 * Forwards log lines to displayMessage only between Start and Stop; the flag is volatile so a Stop
 * on another thread is seen by Log.
 */
using System;

namespace SOLNOTEC.Support
{
    // Hands each line to displayMessage while started
    public class SOLNOTECLogger
    {
        private volatile bool isStarted;
        public Action<string> displayMessage;

        public void Start() => isStarted = true;

        public void Stop() => isStarted = false;

        public void Log(string s)
        {
            if (isStarted) displayMessage?.Invoke(s);
        }
    }
}

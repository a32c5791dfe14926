/*
 * Polls once a second on a thread-pool timer whether a file exists, and reports each change
 * through onChanged. The first check runs as soon as Start is called, and since isSet starts
 * false, a file already present raises onChanged(true) then. Exceptions, including any thrown by
 * onChanged, go to onException.
 */
using System;
using System.IO;
using System.Threading;

namespace SOLNOTEC.Support
{
    // Set while the file folder\name exists, checked every second; the folder is written with backslashes, as on the processor
    public class SOLNOTECFileFlag : IDisposable
    {
        private readonly string sPath;
        private Timer tCheck;
        public Action<bool> onChanged;
        public Action<string, Exception> onException;

        public SOLNOTECFileFlag(string folder, string name)
        {
            // Backslashes become the platform's separator, so the same folder works off the
            // processor.
            sPath = Path.Combine(folder.Replace('\\', Path.DirectorySeparatorChar), name);
        }

        public bool isSet { get; private set; }

        public void Start() => tCheck = new Timer(x => check(), null, 0, 1000);

        public void Dispose() => tCheck?.Dispose();

        private void check()
        {
            try
            {
                bool set = File.Exists(sPath);
                if (set == isSet) return;

                isSet = set;
                onChanged?.Invoke(set);
            }
            catch (Exception e) { onException?.Invoke("SOLNOTECFileFlag.check", e); }
        }
    }
}

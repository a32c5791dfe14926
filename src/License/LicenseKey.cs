using System;
using System.Reflection;
using System.Threading;

namespace SOLNOTEC.License
{
    // The licence of an assembly, checked again every seconds. The check needs the maker's licence service,
    // which cannot be had here: it refuses every ID.
    public class LicenseKey : IDisposable
    {
        private readonly Timer tCheck;
        private string sID;
        public Action onLicensed;

        public LicenseKey(Assembly assembly, int seconds)
        {
            tCheck = new Timer(x => check(), null, seconds * 1000L, seconds * 1000L);
        }

        public bool isLicensed { get; private set; }

        public void setID(string id)
        {
            sID = id;
            check();
        }

        public void Changed(string id) => setID(id);

        // Stops checking
        public void ignoreLicense() => tCheck.Change(Timeout.Infinite, Timeout.Infinite);

        public void Dispose() => tCheck.Dispose();

        // Raises onLicensed when the answer changes
        private void check()
        {
            bool licensed = false; // the licence service refuses sID
            if (licensed == isLicensed) return;

            isLicensed = licensed;
            onLicensed?.Invoke();
        }
    }
}

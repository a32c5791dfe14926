using System.Collections.Concurrent;
using SOLNOTEC.BaseClass;

namespace SOLNOTEC.CoreDotNet
{
    // What the button lists need of their owner: its device and the tile's values
    public interface ICPLLCOwner
    {
        SOLNOTECBaseDevice Device { get; }
        ConcurrentDictionary<string, object> Tile { get; }
    }
}

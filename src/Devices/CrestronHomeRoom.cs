/*
 * A processor room that holds its lights. Switching a room sends one setLevel request for all of
 * its lights.
 */
using System.Collections.Generic;
using System.Linq;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.Devices
{
    // On when any of its lights is on; switching it switches all its lights
    public class CrestronHomeRoom : SOLNOTECRelayDevice
    {
        private readonly SOLNOTECCrestronHome home;
        public int RoomID;
        public readonly List<CrestronHomeLight> Lights = new List<CrestronHomeLight>();

        public CrestronHomeRoom(SOLNOTECCrestronHome home) { this.home = home; }

        /// <summary>
        /// Name order for display. Lights itself keeps the order the processor listed them in.
        /// </summary>
        public IEnumerable<CrestronHomeLight> SortedLights => Lights.OrderBy(l => l.Name);

        /// <summary>
        /// A room with no lights always reads as off.
        /// </summary>
        public override bool isOn => Lights.Any(l => l.isOn);

        public override bool setState(bool on) => home.setLevel(Lights, on ? SOLNOTECAnalog.Crestron100Percent : 0);
    }
}

using System.Collections.Generic;
using SOLNOTEC.BaseClass;
using SOLNOTEC.Support;

namespace SOLNOTEC.Devices
{
    // On at any level above 0; switching it sets the full level or 0
    public class CrestronHomeLight : SOLNOTECRelayDevice
    {
        private readonly SOLNOTECCrestronHome home;
        public int LightID, Level;

        public CrestronHomeLight(SOLNOTECCrestronHome home) { this.home = home; }

        public override bool isOn => Level > 0;

        public override bool setState(bool on) => home.setLevel(new List<CrestronHomeLight> { this }, on ? SOLNOTECAnalog.Crestron100Percent : 0);
    }
}

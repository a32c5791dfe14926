namespace SOLNOTEC.BaseClass
{
    // A device that is on or off and can be switched
    public abstract class SOLNOTECRelayDevice : SOLNOTECBaseDevice
    {
        public abstract bool isOn { get; }

        // False when the device refused
        public abstract bool setState(bool on);
    }
}

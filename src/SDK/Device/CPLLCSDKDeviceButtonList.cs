/*
 * Links a list-buttons device to its owner's tile. The constructor keeps the owner, the device and
 * the owner's own Device as endpoint, then builds the button list through newList.
 */
using System;
using SOLNOTEC.BaseClass;
using SOLNOTEC.CoreDotNet;
using SOLNOTEC.SDK.Extension;

namespace SOLNOTEC.SDK.Device
{
    // A device's list of buttons on its owner's tile
    public class CPLLCSDKDeviceButtonList
    {
        protected readonly ICPLLCOwner owner;
        protected readonly SOLNOTECListButtonsDevice device;
        protected readonly SOLNOTECBaseDevice endpoint;
        protected readonly CPLLCSDKExtensionUIButtonList _list;
        public Action<string> onConsole;

        public CPLLCSDKDeviceButtonList(ICPLLCOwner owner, SOLNOTECListButtonsDevice device, string item, int number)
        {
            this.owner = owner;
            this.device = device;
            endpoint = owner.Device;
            _list = newList(item, number);
        }

        /// <summary>
        /// Virtual and called from the base constructor, so an override runs before the subclass
        /// constructor body has set its fields. The list takes the device's coverType and allows at
        /// most 100 buttons.
        /// </summary>
        protected virtual CPLLCSDKExtensionUIButtonList newList(string item, int number) => new CPLLCSDKExtensionUIButtonList(owner, device.coverType, 100, item, number);
    }
}

/*
 * Wraps a device button list whose UI list is an interlock list, and exposes that list's current
 * value and mode switch.
 */
using SOLNOTEC.CoreDotNet;
using SOLNOTEC.SDK.Extension;
using Crestron.SimplSharp;

namespace SOLNOTEC.SDK.Device
{
	public class CPLLCSDKDeviceListInterlock : CPLLCSDKDeviceButtonList
	{
		public CPLLCSDKDeviceListInterlock(ICPLLCOwner owner, SOLNOTEC.BaseClass.SOLNOTECListButtonsDevice device, string item, int number=10) : base(owner, device, item, number)
		{
		}

		protected override CPLLCSDKExtensionUIButtonList newList(string item, int number)
		{
			onConsole?.Invoke(string.Format("newList({1}, {2} for device={0})", endpoint.Name, item, number));
			// The interlock type matters because Current and setMode cast _list to it and do
			// nothing otherwise.
			return new CPLLCSDKExtensionUIListInterlock(owner, device.coverType, 100, item, number);
		}

		/// <summary>
		/// Empty when _list is not an interlock list or its Current is null.
		/// </summary>
		public string Current => (_list as CPLLCSDKExtensionUIListInterlock)?.Current ?? string.Empty;

		/// <summary>
		/// Logs the call, then forwards the mode, or does nothing if _list has another type.
		/// </summary>
		public void setMode(string mode)
		{
			onConsole?.Invoke("(extension="+ endpoint.Name +")setMode mode="+mode);
			(_list as CPLLCSDKExtensionUIListInterlock)?.setMode(mode);
		}
	}
}

//End of file

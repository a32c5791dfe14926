/*
 * Shared string constants for the host side. They cover the wizard's save step, the configuration
 * item IDs with their labels and descriptions, error texts with the item keys they attach to, and
 * tile keys. Two helpers follow: one reports whether a debugger is attached, and one fills in
 * missing labels.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Host
{
    public static class CPLLCIO
    {
        //
        // CONSTANTS
        public const string sBASE = "Base";
        public const string sINIT = "Init";
        public const string sUNKNOWN = "Unknown";
        public const string sTEMPLATE = "Crestron Home";
        public const string sLIGHTS = "Lights";
        public const string sINSTANCE_LIGHT = "LIGHTS";
        public const string sIP_ADDRESS_LOOPBACK = "127.0.0.1";
        /// <summary>
        /// The stepId that example/Program.cs passes with its save step.
        /// </summary>
        public const string sWIZARD_STEP_SAVE = "Save";

        // Configuration items; the prompts' IDs are their labels
        public const string sHOST = "Host";
        /// <summary>
        /// Port, Token, Poll and Dynamic are the keys example/Program.cs fills.
        /// </summary>
        public const string sPORT = "Port";
        public const string sTOKEN = "Token";
        public const string sPATH = "Path";
        public const string sPOLL = "Poll";
        public const string sDYNAMIC = "Dynamic";
        public const string sSCREEN = "Room screen";
        public const string sPIN = "PIN";
        public const string sTILE_ONLY = "Tile only";
        public const string sCLICK = "Click";
        public const string sFIELDS = "Fields";
        public const string sAUTO = "Auto";
        public const string sFEEDBACK = "Feedback";
        public const string sPOLLING = "Polling";
        public const string sICONS = "Icons";
        /// <summary>
        /// Equal to sHOST, so the Host item's ID and its label are the same.
        /// </summary>
        public const string sARG_NAME_HOST = "Host";
        public const string sARG_DESCRIPTION_HOST = "Host name or IP address of the processor";
        public const string sARG_NAME_PORT = "Port";
        public const string sARG_DESCRIPTION_PORT = "HTTPS port of the processor";
        public const string sARG_NAME_TOKEN = "Access token";
        public const string sARG_DESCRIPTION_TOKEN = "Web API access token of the processor";
        public const string sARG_NAME_PATH = "Path";
        public const string sARG_DESCRIPTION_PATH = "Path in front of /cws/api";
        public const string sARG_NAME_POLL = "Poll seconds";
        public const string sARG_DESCRIPTION_POLL = "Seconds between reads of the lights";
        public const string sARG_NAME_DYNAMIC = "Dynamic names";
        public const string sARG_DESCRIPTION_DYNAMIC = "Append each room's and light's ID to its name";

        // Errors, keyed by the item they name
        public const string sERROR_REQUIRED = "a value is required";
        /// <summary>
        /// ApplyConfigurationItems appends "{Min} to {Max}" to this text.
        /// </summary>
        public const string sERROR_RANGE = "must be a number from";
        /// <summary>
        /// Equal to "Host", so an unreachable-processor error is filed under the Host item.
        /// </summary>
        public const string sKEY_IP_ADDRESS = sHOST;
        public const string sERROR_IP_ADDRESS = "The processor cannot be reached";
        public const string sKEY_USERNAME_PASSWORD = "Username";
        public const string sERROR_USERNAME_PASSWORD = "The username or password is refused";
        /// <summary>
        /// Equal to "Token", so a refused token is filed under the Token item.
        /// </summary>
        public const string sKEY_ACCESS_TOKEN = sTOKEN;
        public const string sERROR_ACCESS_TOKEN = "The access token is refused";
        public const string sKEY_URL = "URL";
        public const string sERROR_URL = "The URL is invalid";

        // Tile
        public const string sTITLE = "Title";
        /// <summary>
        /// establishProperties writes this key only when Settings.hasUi is true, and
        /// removePropertiesUI deletes it.
        /// </summary>
        public const string sUI = "Ui";
        /// <summary>
        /// establishProperties fills this key from Settings.iconClose.
        /// </summary>
        public const string sICON_CLOSE = "IconClose";
        /// <summary>
        /// The prefix of the tile keys for rooms, "All.r", and for lights, "All.r.l", which
        /// example/Program.cs reads.
        /// </summary>
        public const string sTYPE_ALL = "All";
        /// <summary>
        /// The button-list code in CPLLCSDKDeviceListRelays appends On and Off to a button name to
        /// form action names such as "{name} On".
        /// </summary>
        public const string sON = "On";
        public const string sOFF = "Off";
        public const string sON_PRESSED = "On Pressed";
        public const string sOFF_PRESSED = "Off Pressed";

        //
        // FUNCTIONS
        public static bool isTesting() => Debugger.IsAttached;

        // An item with no label shows its ID
        public static void fillIn(IEnumerable<ConfigurationItem> items)
        {
            // Changes the items in place. A null or empty label becomes the ID, and items that
            // already have a label are left alone.
            foreach (ConfigurationItem item in items) if (string.IsNullOrEmpty(item.Label)) item.Label = item.Id;
        }
    }
}

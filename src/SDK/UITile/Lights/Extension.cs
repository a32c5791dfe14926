/*
 * Shows Crestron Home rooms that have lights as up to 50 relay slots, each slot holding up to 50
 * sub-relays for that room's lights. The constructor passes a fixed template device and settings
 * (loopback host, port 443, lights UI) to the host base, connects the Crestron Home client's
 * callbacks to this class, and then builds the relay wrapper and registers its attributes against
 * ApplyConfigurationItems. When a configuration step passes without errors, the wrapper rebuilds
 * its attributes, actions and events; on a save step, the host, port, token, path, poll interval
 * and dynamic flag are read and sent to the client on a thread-pool thread, unless they match the
 * last set applied. When the client delivers data, update(Boolean) refills every slot and raises a
 * definition-changed event.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.Devices;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Host;
using SOLNOTEC.SDK.Device;

namespace SOLNOTEC.SDK.UITile.Lights
{
    public class Extension : CPLLCSDKExtension
    {
        //
        // ATTRIBUTES
        private CPLLCSDKDeviceListRelays _CRelayWrapper;
        /// <summary>
        /// Holds a text key for the last configuration sent to the client; read and written only
        /// under lockCrestronHome.
        /// </summary>
        private string _sPoll;
        private readonly SOLNOTECCrestronHome CCrestronHome = new SOLNOTECCrestronHome();
        /// <summary>
        /// Serializes the check-and-set of _sPoll, so that two configuration passes at once cannot
        /// both start the client with the same settings.
        /// </summary>
        private readonly object lockCrestronHome = new object();

        //
        // PROPS
        public Extension(DriverControllerCreationArgs args, DriverImplementationResources resources) : base(args, resources, CCrestronHome_Base(), CCrestronHome_Settings(), CPLLCIO.sINSTANCE_LIGHT)
        {
            

            //
            // PRE CONFIGURATION
            try
            {
                this.onConsole?.Invoke($"{CPLLCIO.sINSTANCE_LIGHT} isTesting:{isTesting}");

                //
                // CRESTRON HOME
                CCrestronHome.onException = this.onException;
                // Login failures are recorded as an access-token error in eDict, which halts the
                // rest of the configuration step.
                CCrestronHome.onInvalidIP = this.invalidIPAddress;
                CCrestronHome.onInvalidLogin = this.invalidToken;
                CCrestronHome.onError = this.error;
                // Load and update both go to an update overload picked by the delegate type of
                // each callback.
                CCrestronHome.onUpdate = this.update;
                CCrestronHome.onLoad = this.update;

                //
                // COMMENCE
                debuggingChanged(isTesting);

                // The wrapper is given 50 slots, matching the 50 slots that update(Boolean) fills.
                _CRelayWrapper = new CPLLCSDKDeviceListRelays(this, this.Device, CPLLCIO.sTYPE_ALL, 50, null)
                {
                    onConsole = this.toConsole,
                    onException = this.onException,
                    IconNoneOn = CPLLCHConstantsIcons.iconRoom,
                    addAttributes = _CRelayWrapper_addAttributes
                };

                var list = _CRelayWrapper.List;

                list.fromDevice = true;
                list.hasCycle = false;
                // Sub-items carry each room's lights; SubMax 50 matches the Take(50) applied to a
                // room's lights in update(Boolean).
                list.hasSubItems = true;
                list.SubMax = 50;

                list.EventOn = CPLLCIO.sON_PRESSED;
                list.EventOff = CPLLCIO.sOFF_PRESSED;

                // Attributes are registered before properties and before Link, so the
                // configuration callback is in place when the wrapper links up.
                _CRelayWrapper.establishAttributes(ApplyConfigurationItems);
                _CRelayWrapper.establishProperties();
                _CRelayWrapper.Link();
            }
            catch (Exception e) { onException("Extension.Constructor", e); }
        }

        public override void Dispose()
        {
            onConsole?.Invoke("Extension.Dispose...");

            // The client is released first, so it stops calling back before the wrapper it updates
            // is disposed.
            CCrestronHome?.Dispose();
            _CRelayWrapper?.Dispose();

            base.Dispose();
        }
        public override void debuggingChanged(bool on)
        {
            onConsole?.Invoke($"{CPLLCIO.sINSTANCE_LIGHT} debuggingChanged:{on}");

            if (CCrestronHome == null) return;

            // The client's console output follows the debug state and is detached when debugging
            // turns off.
            CCrestronHome.setConsole(on ? this.toConsole : null);
        }

        /// <summary>
        /// Static because the base constructor needs this before the instance exists; the loopback
        /// URL only serves as a template.
        /// </summary>
        private static SOLNOTECBaseDevice CCrestronHome_Base()
        {
            return new SOLNOTECBaseDevice()
            {
                Name = CPLLCIO.sTEMPLATE,
                URL = $"http://{CPLLCIO.sIP_ADDRESS_LOOPBACK}"
            };
        }
        /// <summary>
        /// Also static for the base constructor; port 443 is the default, and the port test in
        /// _CRelayWrapper_attributesReady leaves it out of the address.
        /// </summary>
        private static CPLLCSDKDeviceSettings CCrestronHome_Settings()
        {
            return new CPLLCSDKDeviceSettings
            {
                isExtension = true,
                licenseKey = CPLLCHConstantsNET.androidLicenseKey,
                isDevice = true,
                hasActions = true,
                hasEvents = true,
                isTcp = true,
                defHost = CPLLCIO.sIP_ADDRESS_LOOPBACK,
                defPort = 443,

                ui = "Ui_Lights.html",
                coverType = CPLLCIO.sTYPE_ALL,
                uiTitle = CPLLCIO.sLIGHTS,
                iconClose = CPLLCHConstantsIcons.iconClose,

                promptScreen = true,
                promptPin = true,
                promptTileOnly = true,
                promptClick = false,
                promptFields = false,
                promptAuto = false,
                promptFeedback = false,
                promptPolling = false,
                promptIcons = false,

                defClick = false,
                defFeedback = false,
                defHome = false,
                defRoom = true,
                defTileOnly = false
            };
        }

        private void _CRelayWrapper_addAttributes()
        {
            onConsole?.Invoke("_CRelayWrapper_addAttributes");

            // Adds the settings that _CRelayWrapper_attributesReady reads later: token, path, poll
            // interval and dynamic naming.
            Settings.addString(CPLLCIO.sTOKEN, CPLLCIO.sARG_DESCRIPTION_TOKEN, CPLLCIO.sARG_NAME_TOKEN, string.Empty, true, false);
            Settings.addString(CPLLCIO.sPATH, CPLLCIO.sARG_DESCRIPTION_PATH, CPLLCIO.sARG_NAME_PATH, string.Empty, false, false);
            // The poll setting is registered with the numbers 60, 30 and 300 as given.
            Settings.addNumber(CPLLCIO.sPOLL, CPLLCIO.sARG_DESCRIPTION_POLL, CPLLCIO.sARG_NAME_POLL, 60, 30, 300, false, false);
            Settings.addBoolean(CPLLCIO.sDYNAMIC, CPLLCIO.sARG_DESCRIPTION_DYNAMIC, CPLLCIO.sARG_NAME_DYNAMIC, false, false, false);
        }


        // ---------------------
        // ATTRIBUTES
        //
        private void _CRelayWrapper_attributesReady()
        {
            onConsole?.Invoke("_CRelayWrapper_attributesReady...");

            try
            {
                // Host and token are trimmed, and a missing string becomes empty, so the key built
                // below never holds null.
                string host = Settings.getString(CPLLCIO.sHOST)?.Trim() ?? string.Empty;
                int port = (int)Settings.getLong(CPLLCIO.sPORT);

                string sToken = Settings.getString(CPLLCIO.sTOKEN)?.Trim() ?? string.Empty;
                string sPath = Settings.getString(CPLLCIO.sPATH) ?? string.Empty;
                int iPollSeconds = (int)Settings.getLong(CPLLCIO.sPOLL);
                Boolean isDynamic = Settings.getBool(CPLLCIO.sDYNAMIC);

                // The port is appended only when it is positive and is neither 443 nor 80; for
                // example, host with port 8443 gives "host:8443", while port 443 leaves just
                // "host".
                string sIPAddress = (port > 0) && (port != 443) && (port != 80) ? $"{host}:{port}" : host;

                // Every value that affects the client goes into this key, so any single change
                // forces a re-initialisation.
                string sKey_Check = $"a:{sIPAddress} t:{sToken} p:{sPath} s:{iPollSeconds} d:{isDynamic}";

                lock (lockCrestronHome)
                {
                    // Identical settings return here, so saving without changes does not restart
                    // the client.
                    if (sKey_Check == _sPoll) return;

                    _sPoll = sKey_Check;
                }

                // The client is set up on a pool thread, so the configuration call returns without
                // waiting on it.
                ThreadPool.QueueUserWorkItem(delegate
                    (Object state)
                {
                    CCrestronHome._initializeConfig(sIPAddress, sToken, sPath, iPollSeconds, isDynamic);
                });
            }
            catch (Exception e) { onException("_CRelayWrapper_attributesReady...", e); }
        }

        private void update(Boolean dynamic)
        {
            onConsole?.Invoke($"{CPLLCIO.sINSTANCE_LIGHT} update isDynamic:{dynamic}");

            // At most 50 rooms are used; any rooms beyond that are not shown.
            List<CrestronHomeRoom> list = CCrestronHome.RoomsWithLights.Take(50).ToList();

            // All 50 slots are visited even when there are fewer rooms; for 3 rooms, slots 0 to 2
            // are filled and slots 3 to 49 get a null room, a null name and no lights, which
            // clears any stale entries.
            for (var i = 0; i < 50; i++)
            {
                var room = i < list.Count ? list[i] : null;

                var lightsItems = room?.SortedLights.Take(50).ToList() ?? new List<CrestronHomeLight>();

                if (dynamic)
                {
                    foreach (CrestronHomeLight x in lightsItems)
                    {
                        // The dynamic mode appends the light ID to the name of the shared light
                        // object, once.
                        if (!x.Name.EndsWith($" ({x.LightID})")) x.Name = $"{x.Name} ({x.LightID})";
                    }
                }

                _CRelayWrapper.setRelay(i, room);
                // In dynamic mode the room name also gets its ID appended; here it is rebuilt on
                // each pass, so nothing accumulates.
                _CRelayWrapper.setDeviceName(i, room == null ? null : dynamic ? $"{room.Name} ({room.RoomID})" : room.Name);

                // Lights are handed over as relay devices, the type the wrapper's sub-relay slots
                // take.
                _CRelayWrapper.setSubRelays(i, lightsItems.Cast<SOLNOTECRelayDevice>().ToList());
            }

            // Names are refreshed and the definition change raised before the wrapper pushes its
            // update.
            _CRelayWrapper.refreshNames();

            RaiseDefinitionChangedEvent();

            _CRelayWrapper.update();
        }

        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            try
            {
                this.onConsole?.Invoke($"{CPLLCIO.sINSTANCE_LIGHT} action:{action} stepId:{stepId}");

                if (stepId == CPLLCIO.sINIT) return null; // Skip initial

                // The base runs first and may record errors in eDict; everything below runs only
                // when the step left none.
                base.ApplyConfigurationItems(action, stepId, values);

                if (this.eDict.Count == 0)
                {
                    // The wrapper reloads attributes and then rebuilds its actions and events, so
                    // a definition change is raised after every successful step.
                    _CRelayWrapper.RetrieveAttributes();
                    _CRelayWrapper.establishActions();
                    _CRelayWrapper.establishEvents();
                    _CRelayWrapper.handleInitialization();
                    RaiseDefinitionChangedEvent();

                    // The client is reconfigured only on a data submit or on moving forward from
                    // the save step of the wizard, not on other wizard steps.
                    if (action == DataDrivenConfigurationController.ApplyConfigurationAction.SaveDataSubmitStep
                        || (action == DataDrivenConfigurationController.ApplyConfigurationAction.WizardForward && stepId == CPLLCIO.sWIZARD_STEP_SAVE))
                    {
                        _CRelayWrapper_attributesReady();
                    }

                    onEnd();
                    this.onConsole?.Invoke("FINISHED");
                }
            }
            catch (Exception e) { onException("Extension.ApplyConfigurationItems", e); }

            // Reached after an exception as well, so the controller always gets a result from the
            // handler.
            return handleApplyConfigurationItemsReturn();
        }

        public override void onInitialize()
        {
            onConsole?.Invoke("onInitialize...");

            // The first UI pass goes to the wrapper's initial refresh; later passes use updateUI.
            _CRelayWrapper.updateUIInitialize();
        }

        public override void onUpdate()
        {
            onConsole?.Invoke("onUpdate...");

            _CRelayWrapper.updateUI();
        }

        // ---------------------
        // EVENTS
        //
        private void error(string e)
        {
            onConsole?.Invoke($"error:{e}");
        }

        private void update(SOLNOTECBaseDevice _base)
        {
            // The client's callbacks are attached before the wrapper is built in the constructor,
            // so this guard covers calls that arrive in that window.
            if (_CRelayWrapper == null) return;

            _CRelayWrapper.update();
        }
    }
}

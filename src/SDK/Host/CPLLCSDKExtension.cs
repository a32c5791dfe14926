/*
 * Forms the host-side base for a driver extension. The constructor stores the device, settings and
 * module name, routes console text into a core logger, drops UI properties when the settings have
 * no UI, and then sets up licensing before debugging. Licensing either marks the instance licensed
 * outright, when the executing assembly is the lights tile, or creates a LicenseKey whose
 * onLicensed callback runs licenseHandling, which reacts only to a real change. Debugging follows
 * two file flags plus a first-run flag taken from isTesting; each re-check through debugging()
 * syncs isTesting here and in Settings, starts or stops the logger, attaches the connection
 * console and calls the overridable debuggingChanged. Configuration steps skip the init step, and
 * a license ID change reaches the key only when no validation errors are recorded in eDict.
 */
using System;
using System.Reflection;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Extension;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;
using SOLNOTEC.Support;

namespace SOLNOTEC.SDK.Host
{
    public class CPLLCSDKExtension : CPLLCSDKExtensionBase
    {

        /// <summary>
        /// Stays null when this assembly is the license manager, because establishLicense returns
        /// before creating a key, so callers outside that branch and Dispose must allow for null.
        /// </summary>
        private LicenseKey _licenseHandle = null;
        private bool _isLicenseManager = false;
        private SOLNOTECLogger _loggerCore = new SOLNOTECLogger();
        private SOLNOTECFileFlag _cFileForce;
        private SOLNOTECFileFlag _cFileDebug;
        /// <summary>
        /// Copied from isTesting in establishDebugging; while it is true, debugging() keeps
        /// debugging on whatever the file flags report.
        /// </summary>
        private bool _firstTimeDebug;
        /// <summary>
        /// Replaced by the driver version in establishDebugging; used only as a prefix in console
        /// lines.
        /// </summary>
        private string _projectName = CPLLCIO.sUNKNOWN;


        /// <summary>
        /// Entity and Base point at this instance before anything else runs; any exception goes to
        /// onException, so a throw part-way leaves the later steps, such as licensing or the debug
        /// flags, not set up.
        /// </summary>
        protected CPLLCSDKExtension(DriverControllerCreationArgs args, DriverImplementationResources resources, SOLNOTECBaseDevice device, CPLLCSDKDeviceSettings settings, string module) : base(args, resources, CPLLCIO.sBASE)
        {
            try
            {
                Entity = this;
                Base = this;

                this.Device = device;
                this.Settings = settings;
                this._module = module;

                // Console text goes into the core logger, which only shows it once started, so
                // nothing appears unless testing or debugging is on.
                this.onConsole = this._logger;
                isTesting = CPLLCIO.isTesting();
                Settings.isTesting = isTesting;

                if (!Settings.hasUi)
                {
                    // Extensions without a UI shed their UI properties before licensing and
                    // debugging are set up.
                    removePropertiesUI();
                }

                if (isTesting)
                {
                    // Started here only when testing; otherwise debugging() starts it later and
                    // assigns its display sink at that point.
                    this._loggerCore.Start();
                    this._loggerCore.displayMessage = this.logToConsole;
                }

                onConsole?.Invoke($"CPLLCSDKExtension isTesting:{isTesting}");
                // Licensing comes before debugging, so the license state is already known when the
                // debug flags start reporting changes.
                establishLicense();
                establishDebugging();
            }
            catch (Exception e)
            {
                onException("CPLLCSDKExtension.Constructor", e);
            }
        }
        internal LicenseKey _getLicenseHandle()
        {
            return _licenseHandle;
        }
        internal void _setLicenseHandle(LicenseKey _licenseHandle)
        {
            this._licenseHandle = _licenseHandle;
        }
        public bool isLicenseManager => _isLicenseManager;

        private void _setIsLicenseManager(bool _isLicenseManager)
        {
            this._isLicenseManager = _isLicenseManager;
        }

        /// <summary>
        /// Each handle uses a null check because the license manager never creates a key and a
        /// constructor failure can leave the flags unset.
        /// </summary>
        public override void Dispose()
        {
            this.onConsole?.Invoke($"CPLLCSDKExtension.Dispose...");

            this._getLicenseHandle()?.Dispose();
            this._cFileForce?.Dispose();
            this._cFileDebug?.Dispose();

            this._loggerCore?.Stop();

            // Own resources are released before the base class disposes its own state.
            base.Dispose();
        }
        protected void establishDebugging()
        {
            string sName = Assembly.GetExecutingAssembly().GetName().Name;

            this._firstTimeDebug = this.isTesting;

            // An empty version string falls back to the unknown marker, so console prefixes are
            // never blank.
            this._projectName = SOLNOTECLicenseFiles.driverVersion(Assembly.GetExecutingAssembly());
            if (this._projectName == string.Empty) this._projectName = CPLLCIO.sUNKNOWN;

            this.onConsole?.Invoke($"establishDebugging {sName}");
            // Printed straight to the Crestron console only on a testing start, since the core
            // logger does not echo it without a display sink.
            if (this._firstTimeDebug) CrestronConsole.PrintLine($"{_module}:{_projectName}:establishDebugging");

            // Two flags watch the same debug folder: one named after this assembly, so a single
            // driver can be forced on, and one shared by every extension.
            this._cFileForce = new SOLNOTECFileFlag(@"\NVX360\Debug\System.Extensions", sName);
            this._cFileDebug = new SOLNOTECFileFlag(@"\NVX360\Debug\System.Extensions", "_AllExtensions_");

            foreach (SOLNOTECFileFlag flag in new SOLNOTECFileFlag[] { this._cFileForce, this._cFileDebug })
            {
                // Both handlers are assigned before Start, so the first change notification from
                // either flag reaches them.
                flag.onException = this.onException;
                flag.onChanged = this.logToConsole;

                flag.Start();
            }
        }

        private void debugging()
        {
            this.onConsole?.Invoke($"debugging...");

            // Any one source turns debugging on: the first-run flag, the per-assembly flag, or the
            // shared flag; a flag that does not exist yet counts as off.
            bool on = this._firstTimeDebug || (this._cFileForce?.isSet ?? false) || (this._cFileDebug?.isSet ?? false);

            // Returns early when nothing changed, so repeated flag notifications do not restart
            // the logger or re-fire debuggingChanged.
            if (on == isTesting) return;

            CrestronConsole.PrintLine($"{_module}:{_projectName}:debugging changed:{on}");

            this.isTesting = on; this.Settings.isTesting = on;
            if (on)
            {
                this._loggerCore.Start();

                // When the constructor ran without testing, no display sink was set, so the first
                // switch-on gives the logger the plain module-prefixed console writer; an existing
                // sink is kept.
                if (this._loggerCore.displayMessage == null)
                    this._loggerCore.displayMessage = this.logToConsoleIndirectFixed;
            }
            else this._loggerCore.Stop();

            this.onConsole?.Invoke($"debugging changed:{on} connection exists:{Connection != null}");

            // A connection may not exist yet; when it does, its console output follows the debug
            // state and is detached when debugging turns off.
            if (Connection != null)
            {
                Connection.onConsole = on ? this.toConsole : null;
            }

            // Runs last, after the logger and connection are updated, so subclasses see the final
            // state.
            this.debuggingChanged(on);
        }

        public virtual void debuggingChanged(bool on)
        {
            //EXTEND: override
        }

        protected void establishLicense()
        {
            var namespaceName = System.Reflection.Assembly.GetExecutingAssembly().GetName().Name;
            // Only the assembly with exactly this name acts as license manager; every other
            // assembly gets its own license key.
            this._setIsLicenseManager(namespaceName == "SOLNOTEC.SDK.UITile.Lights");

            this.onConsole?.Invoke($"establishLicense {namespaceName} isLicenseManager:{isLicenseManager}");

            if (isLicenseManager)
            {
                // The license manager counts as licensed without a key, and the returned value
                // leaves _licenseHandle null.
                isLicensed = true;
                return;
            }

            // The key is tied to the executing assembly; the second argument is passed through as
            // given.
            this._setLicenseHandle(new LicenseKey(Assembly.GetExecutingAssembly(), 7200));
            this._getLicenseHandle().setID(Settings.licenseKey);

            // The starting state is copied before the callback is attached, so licenseHandling
            // later compares against this value and fires only on a real change.
            this.isLicensed = this._getLicenseHandle().isLicensed;

            this._getLicenseHandle().onLicensed = this.licenseHandling;
        }
        public override void onEnd(bool reset)
        {
            this.onConsole?.Invoke($"onEnd Reset:{reset} isLicensed:{isLicensed}");

            base.onEnd(reset);

            // An unlicensed instance is put into the expired state at the end of every run, after
            // the base has finished.
            if (!isLicensed)
            {
                onLicenseExpired();
            }
        }
        protected override ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, System.Collections.Generic.IDictionary<string, DriverEntityValue?> values)
        {
            this.onConsole?.Invoke($"CPLLCSDKExtension.ApplyConfigurationItems action:{action} stepId:{stepId}");

            // The init step returns null without calling the base, so none of the steps below run
            // for it.
            if (stepId == CPLLCIO.sINIT) return null; // Skip initial

            base.ApplyConfigurationItems(action, stepId, values);

            // License handling runs only after a step that left no validation errors and only
            // outside the license manager, which has no key to update.
            if (this.eDict.Count == 0 && !this.isLicenseManager)
            {
                string sKey_License = "LicenseID";
                if (Attributes.ContainsKey(sKey_License))
                {
                    // The key is read and passed on only when the attribute changed, so an
                    // unchanged ID does not reset the key; if the attribute is missing, the key is
                    // told to ignore licensing.
                    if (Attributes[sKey_License].Changed)
                    {
                        this._licenseKey = Settings.getString(sKey_License);
                        _getLicenseHandle().Changed(this._licenseKey);
                    }
                }
                else this._getLicenseHandle().ignoreLicense();
            }

            this.onConsole?.Invoke($"CPLLCSDKExtension.ApplyConfigurationItems DONE:{action}");

            return handleApplyConfigurationItemsReturn();
        }
        protected internal void establishConfiguration(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            this.onConsole?.Invoke("CPLLCSDKExtension.establishConfiguration");

            // Definition items are filled in before the controller is built from the same Args, so
            // the controller sees the completed definition.
            CPLLCIO.fillIn(Settings.Args.Definition.Items);

            ConfigurationController = new DelegateDataDrivenConfigurationController(Settings.Args, func, null, null);
            // The same controller is shared with Settings, so settings code and this class work
            // with one instance.
            Settings.ConfigurationController = ConfigurationController;
        }


        // ---------------------
        // Support
        // ---------------------

        protected void invalidIPAddress()
        {
            onConsole?.Invoke($"invalidIPAddress");

            // At most one error per key is recorded, so repeated failures do not add duplicates;
            // any entry makes eDict non-empty, which blocks the license update in
            // ApplyConfigurationItems.
            if (eDict.ContainsKey(CPLLCIO.sKEY_IP_ADDRESS)) return;

            eDict.Add(CPLLCIO.sKEY_IP_ADDRESS, CPLLCIO.sERROR_IP_ADDRESS);
        }
        protected void invalidUsernamePassword()
        {
            onConsole?.Invoke($"invalidUsernamePassword");

            // Same once-per-key rule as invalidIPAddress, for the username and password error.
            if (eDict.ContainsKey(CPLLCIO.sKEY_USERNAME_PASSWORD)) return;

            eDict.Add(CPLLCIO.sKEY_USERNAME_PASSWORD, CPLLCIO.sERROR_USERNAME_PASSWORD);
        }
        protected void invalidToken()
        {
            onConsole?.Invoke($"invalidToken");

            // Same once-per-key rule, for the access token error.
            if (eDict.ContainsKey(CPLLCIO.sKEY_ACCESS_TOKEN)) return;

            eDict.Add(CPLLCIO.sKEY_ACCESS_TOKEN, CPLLCIO.sERROR_ACCESS_TOKEN);
        }
        protected void invalidURL()
        {
            onConsole?.Invoke($"invalidURL");

            // Same once-per-key rule, for the URL error.
            if (eDict.ContainsKey(CPLLCIO.sKEY_URL)) return;

            eDict.Add(CPLLCIO.sKEY_URL, CPLLCIO.sERROR_URL);
        }


        // ---------------------
        // Events
        // ---------------------

        private void _logger(string e) // SIMPL# DEBUG CONSOLE
        {
            // Everything sent to onConsole passes through here into the core logger.
            this._loggerCore.Log(e);
        }

        private void logToConsoleIndirectFixed(string s)
        {
            // Prefixes each line with the module name so output from several extensions can be
            // told apart.
            CrestronConsole.PrintLine($"{_module}:{s}");
        }

        private void logToConsole(bool on) // SIMPL# DEBUG CONSOLE
        {
            // The flag value is ignored; debugging() re-reads both flags and the first-run flag
            // itself.
            debugging();
        }

        private void logToConsole(string s)
        {
            // String messages go straight to the module-prefixed console writer.
            logToConsoleIndirectFixed(s);
        }

        private void licenseHandling()
        {
            // Compares the key's current state with the last copy kept here.
            onConsole?.Invoke($"licenseHandling this.isLicensed:{_getLicenseHandle().isLicensed} isLicensed:{isLicensed}");

            //prevent event loops
            if (isLicensed == _getLicenseHandle().isLicensed) return;

            //set new value
            isLicensed = _getLicenseHandle().isLicensed;

            // A switch to licensed calls onIsLicensed and a switch to unlicensed calls
            // onLicenseExpired; licenseStateChanged then receives the new value in both cases.
            if (isLicensed) onIsLicensed();
            else onLicenseExpired();

            licenseStateChanged(isLicensed);
        }
    }
}

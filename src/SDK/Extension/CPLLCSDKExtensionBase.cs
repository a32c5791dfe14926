/*
 * The base of the extension the host drives, a driver entity whose Tile, Actions and Events are
 * what the host reads, invokes and listens to. ApplyConfigurationItems writes submitted values
 * into the Settings items, marks the ones that changed, and collects errors in eDict.
 * handleApplyConfigurationItemsReturn turns those errors into the result, and onEnd later clears
 * the marks. invoke runs an action only while isLicensed and then calls onUpdate, while raiseEvent
 * forwards only names registered in Events. Subclasses supply behaviour through the virtual hooks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using Crestron.SimplSharp;
using SOLNOTEC.BaseClass;
using SOLNOTEC.CoreDotNet;
using SOLNOTEC.SDK.Host;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionBase : DriverEntity, ICPLLCOwner, IDisposable
    {
        //
        // ATTRIBUTES
        public DriverEntity Entity;
        public CPLLCSDKExtensionBase Base;
        public SOLNOTECBaseDevice Device { get; set; }
        public SOLNOTECBaseDevice Connection;
        public CPLLCSDKDeviceSettings Settings;
        public DelegateDataDrivenConfigurationController ConfigurationController;
        /// <summary>
        /// _module prefixes every line onException prints.
        /// </summary>
        public string _module, _licenseKey;
        /// <summary>
        /// isLicensed starts false, so invoke refuses everything until it is set.
        /// </summary>
        public bool isTesting, isLicensed;
        public Action<string> onConsole;
        /// <summary>
        /// Maps an item ID to "Label: message" and is cleared at the start of each apply.
        /// </summary>
        public readonly Dictionary<string, string> eDict = new Dictionary<string, string>();

        // The tile: the values the host shows, what it can invoke (tile buttons by key, actions by name), the events it can receive
        public ConcurrentDictionary<string, object> Tile { get; } = new ConcurrentDictionary<string, object>();
        public readonly ConcurrentDictionary<string, Action<bool>> Actions = new ConcurrentDictionary<string, Action<bool>>();
        public readonly ConcurrentDictionary<string, bool> Events = new ConcurrentDictionary<string, bool>();
        public Action<string> onEvent;

        //
        // PROPS
        public CPLLCSDKExtensionBase(DriverControllerCreationArgs args, DriverImplementationResources resources, string module)
        {
            _module = module;
        }

        /// <summary>
        /// The same dictionary as Settings.Items, so it throws while Settings is null.
        /// </summary>
        public Dictionary<string, CPLLCSDKDeviceSettings.Item> Attributes => Settings.Items;

        //
        // API
        // The host presses a tile button or invokes an action; nothing happens while unlicensed
        public bool invoke(string id, bool on = true)
        {
            // An unknown ID also returns false.
            if (!isLicensed || !Actions.TryGetValue(id, out Action<bool> action)) return false;

            // Runs synchronously. If the action throws, the exception reaches the caller and
            // onUpdate is skipped.
            action(on);
            onUpdate();
            return true;
        }

        public void raiseEvent(string name)
        {
            // Events works as a filter; its bool values are never read.
            if (Events.ContainsKey(name)) onEvent?.Invoke(name);
        }

        public void toConsole(string s) => onConsole?.Invoke(s);

        /// <summary>
        /// Prints "{module}:{where}:{message}" to the console whether or not onConsole is set.
        /// </summary>
        public void onException(string where, Exception e) => CrestronConsole.PrintLine($"{_module}:{where}:{e.Message}");

        public virtual void Dispose() => onEvent = null;

        //
        // EXTEND
        public virtual void onInitialize() { }
        public virtual void onUpdate() { }
        public virtual void onIsLicensed() => onConsole?.Invoke("onIsLicensed");
        public virtual void onLicenseExpired() => onConsole?.Invoke("onLicenseExpired");
        public virtual void licenseStateChanged(bool on) => RaiseDefinitionChangedEvent();

        public void onEnd() => onEnd(true);

        // Ends an applied step; reset clears the Changed marks
        public virtual void onEnd(bool reset)
        {
            // Passing false keeps the Changed marks.
            if (reset) foreach (CPLLCSDKDeviceSettings.Item item in Settings.Items.Values) item.Changed = false;
        }

        // Stores the step's values and puts an error into eDict for an empty required item or a number out of range
        protected virtual ConfigurationItemErrors ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction action, string stepId, IDictionary<string, DriverEntityValue?> values)
        {
            eDict.Clear();

            foreach (KeyValuePair<string, DriverEntityValue?> value in values)
            {
                // Values without a matching item are ignored, and items absent from values keep
                // their current value.
                if (!Settings.Items.TryGetValue(value.Key, out CPLLCSDKDeviceSettings.Item item)) continue;

                // The trimmed text is used only for the checks; item.Value keeps the untrimmed
                // value. A null value becomes "".
                string s = Convert.ToString(value.Value?.Value)?.Trim() ?? string.Empty;
                // Compares string forms, so 5 and "5" do not count as a change.
                item.Changed = Convert.ToString(item.Value) != Convert.ToString(value.Value?.Value);
                item.Value = value.Value?.Value;

                // The required check wins over the range check. A range applies only when Max >
                // Min; with Min 1 and Max 60, " 30 " passes, while "0", "abc" or an empty value
                // gives "Label: must be a number from 1 to 60".
                if (item.Required && s.Length == 0) eDict[item.Id] = $"{item.Label}: {CPLLCIO.sERROR_REQUIRED}";
                else if (item.Max > item.Min && !(long.TryParse(s, out long n) && n >= item.Min && n <= item.Max)) eDict[item.Id] = $"{item.Label}: {CPLLCIO.sERROR_RANGE} {item.Min} to {item.Max}";
            }

            return handleApplyConfigurationItemsReturn();
        }

        /// <summary>
        /// Null when eDict is empty.
        /// </summary>
        protected ConfigurationItemErrors handleApplyConfigurationItemsReturn() => eDict.Count == 0 ? null : new ConfigurationItemErrors(eDict);

        protected void removePropertiesUI() => Tile.TryRemove(CPLLCIO.sUI, out _);
    }
}

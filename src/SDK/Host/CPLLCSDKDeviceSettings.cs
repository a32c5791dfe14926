/*
 * Collects the configuration items a device extension offers the host. Callers set the flags and
 * defaults first. addStandard then adds host and port when isTcp, plus one boolean item for each
 * prompt flag that is true. addString, addNumber and addBoolean add any other items. Each item
 * goes both into Items, keyed by ID, and into Args.Definition.Items, which the host reads, and the
 * get methods convert an item's Value back by ID.
 */
using System;
using System.Collections.Generic;
using Crestron.DeviceDrivers.SDK.EntityModel;

namespace SOLNOTEC.SDK.Host
{
    public class CPLLCSDKDeviceSettings
    {
        // A configuration item with the value last applied
        public class Item : ConfigurationItem
        {
            /// <summary>
            /// Starts as the default in add; getString, getLong and getBool read and convert it.
            /// </summary>
            public object Value;
            public bool Changed;
        }

        //
        // ATTRIBUTES
        public bool isExtension, isDevice, hasActions, hasEvents, isTcp, isTesting;
        public bool promptScreen, promptPin, promptTileOnly, promptClick, promptFields, promptAuto, promptFeedback, promptPolling, promptIcons;
        public bool defClick, defFeedback, defHome, defRoom, defTileOnly;
        public string licenseKey, defHost, ui, coverType, uiTitle, iconClose;
        public int defPort;

        public readonly ConfigurationArgs Args = new ConfigurationArgs();
        public DelegateDataDrivenConfigurationController ConfigurationController;
        public readonly Dictionary<string, Item> Items = new Dictionary<string, Item>();
        public readonly List<string> Prompts = new List<string>();

        /// <summary>
        /// True when ui is neither null nor empty.
        /// </summary>
        public bool hasUi => !string.IsNullOrEmpty(ui);

        //
        // API
        // Host and port when isTcp, then an item for each prompt that is true
        public void addStandard()
        {
            if (isTcp)
            {
                addString(CPLLCIO.sHOST, CPLLCIO.sARG_DESCRIPTION_HOST, CPLLCIO.sARG_NAME_HOST, defHost, true, false);
                // The range 1 to 65535 covers every valid TCP port number.
                addNumber(CPLLCIO.sPORT, CPLLCIO.sARG_DESCRIPTION_PORT, CPLLCIO.sARG_NAME_PORT, defPort, 1, 65535, true, false);
            }

            // Pairs each prompt flag with its item ID and default; pin, fields, auto, polling and
            // icons always default to false, and items are added in this order.
            var prompts = new (bool on, string id, bool def)[] {
                (promptScreen, CPLLCIO.sSCREEN, defRoom), (promptPin, CPLLCIO.sPIN, false), (promptTileOnly, CPLLCIO.sTILE_ONLY, defTileOnly),
                (promptClick, CPLLCIO.sCLICK, defClick), (promptFields, CPLLCIO.sFIELDS, false), (promptAuto, CPLLCIO.sAUTO, false),
                (promptFeedback, CPLLCIO.sFEEDBACK, defFeedback), (promptPolling, CPLLCIO.sPOLLING, false), (promptIcons, CPLLCIO.sICONS, false) };

            foreach (var prompt in prompts)
            {
                if (!prompt.on) continue;
                // The ID also serves as description and label, and the item is neither required
                // nor hidden.
                addBoolean(prompt.id, prompt.id, prompt.id, prompt.def, false, false);
                // Prompts lists only the items actually added, in table order.
                Prompts.Add(prompt.id);
            }
        }

        public void addString(string id, string description, string name, string def, bool required, bool hidden) => add(id, description, name, def, required, hidden, 0, 0);
        public void addNumber(string id, string description, string name, long def, long min, long max, bool required, bool hidden) => add(id, description, name, def, required, hidden, min, max);
        public void addBoolean(string id, string description, string name, bool def, bool required, bool hidden) => add(id, description, name, def, required, hidden, 0, 0);

        /// <summary>
        /// An ID that was never added throws KeyNotFoundException; Convert parses strings, so a
        /// Value of "30" gives 30 from getLong.
        /// </summary>
        public string getString(string id) => Convert.ToString(Items[id].Value);
        public long getLong(string id) => Convert.ToInt64(Items[id].Value);
        public bool getBool(string id) => Convert.ToBoolean(Items[id].Value);

        //
        // LOCAL
        private void add(string id, string description, string name, object def, bool required, bool hidden, long min, long max)
        {
            var item = new Item { Id = id, Description = description, Label = name, Default = def, Value = def, Required = required, Hidden = hidden, Min = min, Max = max };
            // A second add with the same ID replaces the entry in Items, but the definition list
            // gains a further item.
            Items[id] = item;
            Args.Definition.Items.Add(item);
        }
    }
}

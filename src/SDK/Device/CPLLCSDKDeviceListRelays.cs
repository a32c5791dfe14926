using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.SDK.Extension;
using SOLNOTEC.SDK.Host;

namespace SOLNOTEC.SDK.Device
{
    // The tile's list of relay devices: a press or action on a button switches its relay
    public class CPLLCSDKDeviceListRelays : IDisposable
    {
        //
        // ATTRIBUTES
        private readonly CPLLCSDKExtension owner;
        private readonly SOLNOTECRelayDevice[] relays;
        private readonly List<SOLNOTECRelayDevice>[] subRelays;
        private readonly List<string> actions = new List<string>(), events = new List<string>();
        public readonly CPLLCSDKExtensionUIButtonList List;
        public Action<string> onConsole;
        public Action<string, Exception> onException;
        public Action addAttributes;

        public string IconNoneOn { set => List.Icon = value; }

        //
        // PROPS
        // Buttons are keyed by item, or by type when item is null
        public CPLLCSDKDeviceListRelays(CPLLCSDKExtension owner, SOLNOTECBaseDevice device, string type, int number, string item)
        {
            this.owner = owner;
            List = new CPLLCSDKExtensionUIButtonList(owner, type, 100, item ?? type, number);
            relays = new SOLNOTECRelayDevice[List.Buttons.Length];
            subRelays = relays.Select(r => new List<SOLNOTECRelayDevice>()).ToArray();
        }

        //
        // API
        public void setRelay(int i, SOLNOTECRelayDevice relay) => relays[i] = relay;

        public void setDeviceName(int i, string name) => List.Buttons[i].Name = name;

        // Up to SubMax sub-relays, one sub-button each
        public void setSubRelays(int i, List<SOLNOTECRelayDevice> list)
        {
            if (!List.hasSubItems) return;

            subRelays[i] = list.Take(List.SubMax).ToList();
            List.Buttons[i].Subs = subRelays[i].Select(r => new CPLLCSDKExtensionUIButtonList.Button()).ToList();
        }

        // Sub-button names from the devices, then the actions and events named after the buttons
        public void refreshNames()
        {
            if (List.fromDevice)
                for (int i = 0; i < relays.Length; i++)
                    for (int j = 0; j < subRelays[i].Count; j++) List.Buttons[i].Subs[j].Name = subRelays[i][j].Name;

            establishActions();
            establishEvents();
        }

        // Relay states into the tile
        public void update()
        {
            for (int i = 0; i < relays.Length; i++)
            {
                List.Buttons[i].On = relays[i]?.isOn ?? false;
                for (int j = 0; j < subRelays[i].Count; j++) List.Buttons[i].Subs[j].On = subRelays[i][j].isOn;
            }

            updateUI();
        }

        // The standard items, the extension's own, then the configuration controller
        public void establishAttributes(DelegateDataDrivenConfigurationController.ApplyConfigurationItemValuesFunc func)
        {
            owner.Settings.addStandard();
            addAttributes?.Invoke();
            owner.establishConfiguration(func);
        }

        public void establishProperties()
        {
            owner.Tile[CPLLCIO.sTITLE] = owner.Settings.uiTitle;
            owner.Tile[CPLLCIO.sICON_CLOSE] = owner.Settings.iconClose;
            if (owner.Settings.hasUi) owner.Tile[CPLLCIO.sUI] = owner.Settings.ui;
        }

        // Each tile button switches its relay when the host presses it
        public void Link()
        {
            for (int i = 0; i < relays.Length; i++)
            {
                int a = i;
                owner.Actions[List.key(a)] = on => press(a, -1, on);
                for (int j = 0; j < List.SubMax; j++)
                {
                    int b = j;
                    owner.Actions[List.key(a, b)] = on => press(a, b, on);
                }
            }
        }

        // The prompts' values, for the host
        public void RetrieveAttributes()
        {
            foreach (string id in owner.Settings.Prompts) owner.Tile[id] = owner.Settings.Items[id].Value;
        }

        // An on and an off action for each named button
        public void establishActions()
        {
            establish(owner.Actions, actions, owner.Settings.hasActions, CPLLCIO.sON, CPLLCIO.sOFF, (key, on) => x => owner.Actions[key](on));
        }

        // Its EventOn and EventOff events for each named button
        public void establishEvents()
        {
            establish(owner.Events, events, owner.Settings.hasEvents, List.EventOn, List.EventOff, (key, on) => on);
        }

        public void handleInitialization() => owner.onInitialize();

        public void updateUIInitialize()
        {
            establishProperties();
            update();
        }

        public void updateUI() => List.show();

        public void Dispose()
        {
            owner.Actions.Clear();
            owner.Events.Clear();
        }

        //
        // LOCAL
        // Replaces the names made before with "{name} {on}" and "{name} {off}" for each named button
        private void establish<T>(ConcurrentDictionary<string, T> target, List<string> names, bool make, string on, string off, Func<string, bool, T> value)
        {
            foreach (string name in names) target.TryRemove(name, out _);
            names.Clear();
            if (!make) return;

            foreach (var (key, button) in List.Named.ToList())
                foreach (bool state in new[] { true, false })
                {
                    names.Add($"{button.Name} {(state ? on : off)}");
                    target[names[names.Count - 1]] = value(key, state);
                }
        }

        private void press(int i, int j, bool on)
        {
            try
            {
                SOLNOTECRelayDevice relay = j < 0 ? relays[i] : j < subRelays[i].Count ? subRelays[i][j] : null;
                if (relay == null) return;
                if (List.hasCycle) on = !relay.isOn;

                onConsole?.Invoke($"press {List.key(i, j)} on:{on}");
                if (!relay.setState(on)) return;

                update();
                owner.raiseEvent($"{(j < 0 ? List.Buttons[i] : List.Buttons[i].Subs[j]).Name} {(on ? List.EventOn : List.EventOff)}");
            }
            catch (Exception e) { onException?.Invoke("CPLLCSDKDeviceListRelays.press", e); }
        }
    }
}

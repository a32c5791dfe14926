using System;
using System.Collections.Generic;
using System.Linq;
using SOLNOTEC.CoreDotNet;

namespace SOLNOTEC.SDK.Extension
{
    // The tile's list of buttons: the owner's Tile holds the list's type under its item, and each named
    // button under "{item}.{i}" (sub-buttons "{item}.{i}.{j}") with ".On" and ".Icon"
    public class CPLLCSDKExtensionUIButtonList
    {
        public class Button
        {
            public string Name;
            public bool On;
            public List<Button> Subs = new List<Button>();
        }

        //
        // ATTRIBUTES
        protected readonly ICPLLCOwner owner;
        public readonly string Item, CoverType;
        public readonly Button[] Buttons;
        public bool fromDevice, hasCycle, hasSubItems;
        public int SubMax;
        public string EventOn, EventOff, Icon;

        //
        // PROPS
        // Holds number buttons, at most max
        public CPLLCSDKExtensionUIButtonList(ICPLLCOwner owner, string coverType, int max, string item, int number)
        {
            this.owner = owner;
            CoverType = coverType;
            Item = item;
            Buttons = Enumerable.Range(0, Math.Min(number, max)).Select(i => new Button()).ToArray();
        }

        public string key(int i, int j = -1) => j < 0 ? $"{Item}.{i}" : $"{Item}.{i}.{j}";

        // The named buttons, each followed by its named sub-buttons
        public IEnumerable<(string key, Button button)> Named
        {
            get
            {
                for (int i = 0; i < Buttons.Length; i++)
                {
                    if (Buttons[i].Name != null) yield return (key(i), Buttons[i]);
                    for (int j = 0; j < Buttons[i].Subs.Count; j++)
                        if (Buttons[i].Subs[j].Name != null) yield return (key(i, j), Buttons[i].Subs[j]);
                }
            }
        }

        //
        // API
        // Writes the named buttons into the tile and removes the rest
        public void show()
        {
            var keys = new HashSet<string>();
            owner.Tile[Item] = CoverType;

            foreach (var (key, button) in Named.ToList())
            {
                keys.UnionWith(new[] { key, key + ".On", key + ".Icon" });
                owner.Tile[key] = button.Name;
                owner.Tile[key + ".On"] = button.On;
                owner.Tile[key + ".Icon"] = Icon;
            }

            foreach (string key in owner.Tile.Keys)
                if (key.StartsWith(Item + ".") && !keys.Contains(key)) owner.Tile.TryRemove(key, out _);
        }
    }
}

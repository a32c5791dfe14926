using SOLNOTEC.CoreDotNet;

namespace SOLNOTEC.SDK.Extension
{
    // A button list in which one mode is current; each button is a mode named "{item} {n}"
    public class CPLLCSDKExtensionUIListInterlock : CPLLCSDKExtensionUIButtonList
    {
        public string Current { get; private set; } = string.Empty;

        public CPLLCSDKExtensionUIListInterlock(ICPLLCOwner owner, string coverType, int max, string item, int number) : base(owner, coverType, max, item, number)
        {
            for (int i = 0; i < Buttons.Length; i++) Buttons[i].Name = $"{item} {i + 1}";
        }

        // The mode's button is the only one on
        public void setMode(string mode)
        {
            Current = mode ?? string.Empty;
            foreach (Button button in Buttons) button.On = button.Name == Current;
            show();
        }
    }
}

// Does the host's part, as Crestron Home would: creates the Lights extension, applies a save, shows the tile, presses a button.
// Usage: Example <host> <port> <token> [--poll seconds] [--dynamic] [--press "room or light" on|off]
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.SDK.Host;
using SOLNOTEC.SDK.UITile.Lights;

// The save step's values, keyed by the item IDs. The first three arguments must be present, or
// indexing throws. Dynamic is true when "--dynamic" appears anywhere in the arguments.
var values = new Dictionary<string, DriverEntityValue?>
{
    [CPLLCIO.sHOST] = new DriverEntityValue(args[0]),
    [CPLLCIO.sPORT] = new DriverEntityValue(args[1]),
    [CPLLCIO.sTOKEN] = new DriverEntityValue(args[2]),
    [CPLLCIO.sDYNAMIC] = new DriverEntityValue(args.Contains("--dynamic")),
};
// IndexOf returns -1 for an absent flag, so each "> 0" test skips it. The token after a flag must
// exist, or indexing throws.
int poll = Array.IndexOf(args, "--poll"), press = Array.IndexOf(args, "--press");
if (poll > 0) values[CPLLCIO.sPOLL] = new DriverEntityValue(args[poll + 1]);

using var lights = new Extension(new DriverControllerCreationArgs(), new DriverImplementationResources());
var events = new List<string>();
lights.onEvent = events.Add;

var errors = lights.ConfigurationController.ApplyConfigurationItems(DataDrivenConfigurationController.ApplyConfigurationAction.SaveDataSubmitStep, CPLLCIO.sWIZARD_STEP_SAVE, values);
string room0 = $"{CPLLCIO.sTYPE_ALL}.0";
SpinWait.SpinUntil(() => errors != null || lights.eDict.Count > 0 || lights.Tile.ContainsKey(room0), 15000);
// The cast gives both sides of ?? the same type. Returned errors are printed first, and eDict only
// when nothing was returned.
foreach (var error in (IDictionary<string, string>)errors ?? lights.eDict) Console.WriteLine($"error {error.Key}: {error.Value}");
if (!lights.Tile.ContainsKey(room0)) return 1;
show();

if (press > 0)
{
    // Matches the argument against each tile value under "All.", covering rooms at "All.r" and
    // lights at "All.r.l". First throws when nothing matches.
    string key = lights.Tile.First(t => t.Key.StartsWith(CPLLCIO.sTYPE_ALL + ".") && Equals(t.Value, args[press + 1])).Key;
    // Any third word other than "on" switches off.
    Console.WriteLine($"press {args[press + 1]} {args[press + 2]}: {lights.invoke(key, args[press + 2] == "on")}");
    foreach (string name in events) Console.WriteLine($"event {name}");
    show();
}
return 0;

void show()
{
    Console.WriteLine(lights.Tile[CPLLCIO.sTITLE]);
    string state(string key) => (bool)lights.Tile[key + ".On"] ? "on" : "off";
    // Rooms are read from index 0 upward and the loop stops at the first gap. Lights are read the
    // same way.
    for (int r = 0; lights.Tile.TryGetValue($"{CPLLCIO.sTYPE_ALL}.{r}", out var room); r++)
    {
        Console.WriteLine($"  {room}: {state($"{CPLLCIO.sTYPE_ALL}.{r}")}");
        for (int l = 0; lights.Tile.TryGetValue($"{CPLLCIO.sTYPE_ALL}.{r}.{l}", out var light); l++) Console.WriteLine($"    {light}: {state($"{CPLLCIO.sTYPE_ALL}.{r}.{l}")}");
    }
}

using System.Text.Json.Nodes;
using SOLNOTEC.SDK.Host;
using SOLNOTEC.SDK.UITile.Lights;
using Xunit;
using static Crestron.DeviceDrivers.SDK.EntityModel.DataDrivenConfigurationController.ApplyConfigurationAction;

// Against the stand-in processor, on this machine
public class LightsTests
{
    static Extension save(int port, string token, bool dynamic = false)
    {
        var extension = Host.create();
        Assert.Null(Host.apply(extension, SaveDataSubmitStep, CPLLCIO.sWIZARD_STEP_SAVE, (CPLLCIO.sHOST, "127.0.0.1"), (CPLLCIO.sPORT, port), (CPLLCIO.sTOKEN, token), (CPLLCIO.sDYNAMIC, dynamic)));
        return extension;
    }

    static bool shown(Extension extension, string key) => SpinWait.SpinUntil(() => extension.Tile.ContainsKey(key), 10000);

    [Fact]
    public async Task Rooms_and_lights_reach_the_tile_and_presses_switch_them_on_the_processor()
    {
        var data = JsonNode.Parse(File.ReadAllText("rooms.json"));
        var processor = Processor.Start(19441, "token", data);
        using var extension = save(19441, "token");
        // The last key that the tile writes
        Assert.True(shown(extension, "All.1.Icon"));
        // Rooms are keys All.n and their lights All.n.m; the expected names come from rooms.json.
        Assert.Equal(new object[] { "Kitchen", true, "Kitchen Downlights", false, "Kitchen Island", "Living Room", false }, new[] { "All.0", "All.0.On", "All.0.0", "All.0.0.On", "All.0.1", "All.1", "All.1.On" }.Select(k => extension.Tile[k]));
        Assert.False(extension.Tile.ContainsKey("All.2"));

        var events = new List<string>();
        extension.onEvent = events.Add;
        // Switching a light on sets its level on the processor to 65535 and updates its tile key.
        Assert.True(extension.invoke("All.0.0", true));
        Assert.Equal(65535, (int)data["lights"][0]["level"]);
        Assert.Equal(true, extension.Tile["All.0.0.On"]);

        // The key expires when the processor starts again
        await processor.DisposeAsync();
        // The restarted processor issues a new key, so this invoke only succeeds if the extension
        // logs in again.
        processor = Processor.Start(19441, "token", data);
        Assert.True(extension.invoke("Kitchen Off"));
        // Kitchen Off sets both lights of the room, the first two in the data, to 0.
        Assert.Equal(new[] { 0, 0 }, new[] { 0, 1 }.Select(i => (int)data["lights"][i]["level"]));
        Assert.Equal(false, extension.Tile["All.0.On"]);
        // onEvent receives one "Pressed" name for each invoke, in call order.
        Assert.Equal(new[] { "Kitchen Downlights On Pressed", "Kitchen Off Pressed" }, events);

        extension.isLicensed = false;
        // Unlicensed, invoke returns false and nothing reaches the processor.
        Assert.False(extension.invoke("All.0.0", true));
        Assert.Equal(0, (int)data["lights"][0]["level"]);
        await processor.DisposeAsync();
    }

    [Fact]
    public void A_refused_token_and_an_unreachable_processor_are_reported()
    {
        using var processor = Processor.Start(19442, "token", JsonNode.Parse(File.ReadAllText("rooms.json")));
        using var refused = save(19442, "other");
        using var unreachable = save(19443, "token");
        // The refused token is reported under the access-token key, and the port with no listener
        // under the IP-address key.
        Assert.True(SpinWait.SpinUntil(() => refused.eDict.ContainsKey(CPLLCIO.sKEY_ACCESS_TOKEN) && unreachable.eDict.ContainsKey(CPLLCIO.sKEY_IP_ADDRESS), 10000));
    }

    [Fact]
    public void The_tile_holds_50_rooms_of_50_lights_with_IDs_appended_once()
    {
        var rooms = new JsonArray(Enumerable.Range(0, 51).Select(r => (JsonNode)new JsonObject { ["id"] = r, ["name"] = $"Room {r:D2}" }).ToArray());
        // Light l gets ID 100 + l and room max(0, l - 50): lights 0 to 50 all go to room 0, then
        // light 51 to room 1, up to light 100 in room 50.
        var lights = new JsonArray(Enumerable.Range(0, 101).Select(l => (JsonNode)new JsonObject { ["id"] = 100 + l, ["name"] = $"Light {l:D3}", ["roomId"] = Math.Max(0, l - 50), ["level"] = 0 }).ToArray());
        using var processor = Processor.Start(19444, "token", new JsonObject { ["rooms"] = rooms, ["lights"] = lights });
        // Passing dynamic as true appends each ID to its name in parentheses.
        using var extension = save(19444, "token", true);
        Assert.True(shown(extension, "All.49"));
        Assert.Equal(new object[] { "Room 00 (0)", "Light 000 (100)", "Light 049 (149)", "Room 49 (49)" }, new[] { "All.0", "All.0.0", "All.0.49", "All.49" }.Select(k => extension.Tile[k]));
        // The tile stops at 50 rooms and 50 lights per room, so room 50 and light 50 of room 0 are
        // left out.
        Assert.False(extension.Tile.ContainsKey("All.50") || extension.Tile.ContainsKey("All.0.50"));

        int definitions = 0;
        extension.DefinitionChanged += (s, e) => definitions++;
        Assert.Null(Host.apply(extension, SaveDataSubmitStep, CPLLCIO.sWIZARD_STEP_SAVE, (CPLLCIO.sPOLL, 31)));
        // A second save, with poll 31, has raised DefinitionChanged twice within 10 s.
        Assert.True(SpinWait.SpinUntil(() => definitions == 2, 10000));
        // After the reload the ID is still appended only once, not twice.
        Assert.Equal("Light 000 (100)", extension.Tile["All.0.0"]);
    }
}

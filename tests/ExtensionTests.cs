/*
 * xUnit tests drive Extension as the host would. Host.create builds it, and Host.apply wraps each
 * value in a DriverEntityValue and passes one configuration step to the extension's controller.
 * The tests then read back the definition, the returned errors, the settings, the tile and the
 * count of DefinitionChanged events.
 */
using Crestron.DeviceDrivers.EntityModel;
using Crestron.DeviceDrivers.EntityModel.Data;
using Crestron.DeviceDrivers.SDK;
using Crestron.DeviceDrivers.SDK.EntityModel;
using SOLNOTEC.BaseClass;
using SOLNOTEC.License;
using SOLNOTEC.SDK.Device;
using SOLNOTEC.SDK.Host;
using SOLNOTEC.SDK.UITile.Lights;
using Xunit;
using static Crestron.DeviceDrivers.SDK.EntityModel.DataDrivenConfigurationController.ApplyConfigurationAction;

// The host's part: it creates the extension and applies configuration steps through its controller
public static class Host
{
    public static Extension create() => new Extension(new DriverControllerCreationArgs(), new DriverImplementationResources());

    public static ConfigurationItemErrors apply(Extension extension, DataDrivenConfigurationController.ApplyConfigurationAction action, string step, params (string id, object value)[] values) =>
        extension.ConfigurationController.ApplyConfigurationItems(action, step, values.ToDictionary(v => v.id, v => (DriverEntityValue?)new DriverEntityValue(v.value)));
}

public class ExtensionTests
{
    [Fact]
    public void Configuration_defines_the_items_and_a_save_is_checked_before_it_runs()
    {
        using var extension = Host.create();
        var items = extension.ConfigurationController.Args.Definition.Items.ToDictionary(i => i.Id);
        // Numbers come back as long because addNumber stores its default as long.
        Assert.Equal(new object[] { "127.0.0.1", 443L, "", 60L, false, false }, new[] { CPLLCIO.sHOST, CPLLCIO.sPORT, CPLLCIO.sTOKEN, CPLLCIO.sPOLL, CPLLCIO.sDYNAMIC, CPLLCIO.sTILE_ONLY }.Select(id => items[id].Default));
        Assert.True(items[CPLLCIO.sTOKEN].Required);
        Assert.Equal((30, 300), (items[CPLLCIO.sPOLL].Min, items[CPLLCIO.sPOLL].Max));
        Assert.Contains(CPLLCIO.sSCREEN, items.Keys);
        Assert.Contains(CPLLCIO.sPIN, items.Keys);
        // The click prompt is not offered, while screen and pin are.
        Assert.DoesNotContain(CPLLCIO.sCLICK, items.Keys);

        int definitions = 0;
        extension.DefinitionChanged += (s, e) => definitions++;

        // A blank token and a poll of 10, below the minimum of 30, each give an error keyed by
        // item ID. The failed save raises no DefinitionChanged, yet the path item is still marked
        // Changed.
        var errors = Host.apply(extension, SaveDataSubmitStep, CPLLCIO.sWIZARD_STEP_SAVE, (CPLLCIO.sTOKEN, " "), (CPLLCIO.sPOLL, 10), (CPLLCIO.sPATH, "/x"));
        Assert.Equal(new[] { CPLLCIO.sPOLL, CPLLCIO.sTOKEN }, errors.Keys.Order());
        Assert.Equal(0, definitions);
        Assert.True(extension.Attributes[CPLLCIO.sPATH].Changed);

        // A forward step on the init step returns no errors but leaves the path at its saved
        // value.
        Assert.Null(Host.apply(extension, WizardForward, CPLLCIO.sINIT, (CPLLCIO.sPATH, "/y")));
        Assert.Equal("/x", extension.Settings.getString(CPLLCIO.sPATH));

        // A poll given as the string "30" is accepted; the step raises DefinitionChanged once and
        // clears the token's Changed flag.
        Assert.Null(Host.apply(extension, WizardForward, "Connection", (CPLLCIO.sTOKEN, "token"), (CPLLCIO.sPOLL, "30")));
        Assert.Equal(1, definitions);
        Assert.False(extension.Attributes[CPLLCIO.sTOKEN].Changed);
    }

    [Fact]
    public void A_flag_file_turns_debugging_on_and_its_removal_off()
    {
        string folder = @"\NVX360\Debug\System.Extensions".Replace('\\', Path.DirectorySeparatorChar);
        // The flag file is named after the extension's assembly.
        string flag = Path.Combine(Directory.CreateDirectory(folder).FullName, typeof(Extension).Assembly.GetName().Name);
        var output = new StringWriter();
        TextWriter console = Console.Out;
        // The writer is synchronized because the timer thread writes to the console too.
        Console.SetOut(TextWriter.Synchronized(output));
        try
        {
            using var extension = Host.create();
            File.WriteAllText(flag, "");
            // Up to 5 s, since the flag file is polled only once a second.
            Assert.True(SpinWait.SpinUntil(() => extension.isTesting, 5000));
            extension.toConsole("line while on");
            // Console lines are prefixed with the instance name and a colon.
            Assert.Contains($"{CPLLCIO.sINSTANCE_LIGHT}:line while on", output.ToString());

            File.Delete(flag);
            Assert.True(SpinWait.SpinUntil(() => !extension.isTesting, 5000));
            extension.toConsole("line while off");
            Assert.DoesNotContain("line while off", output.ToString());
        }
        finally
        {
            // Deleting a file that is already gone does not throw, so this cleanup is harmless
            // after a passing run.
            File.Delete(flag);
            Console.SetOut(console);
        }
    }

    [Fact]
    public void LicenseKey_refuses_every_ID()
    {
        using var license = new LicenseKey(typeof(Extension).Assembly, 1);
        bool raised = false;
        license.onLicensed = () => raised = true;
        license.setID("ID-1");
        license.Changed("ID-2");
        // Gives any check running in the background time to finish before asserting.
        Thread.Sleep(1500);
        Assert.False(license.isLicensed);
        Assert.False(raised);
    }

    [Fact]
    public void Interlock_list_has_one_current_mode()
    {
        using var extension = Host.create();
        var list = new CPLLCSDKDeviceListInterlock(extension, new SOLNOTECListButtonsDevice { coverType = "Modes" }, "Mode", 3);
        // No mode is current before the first setMode.
        Assert.Equal("", list.Current);

        list.setMode("Mode 2");
        list.setMode("Mode 3");
        Assert.Equal("Mode 3", list.Current);
        // Only key Mode.2.On, for "Mode 3", is true: setting a mode clears the one set before.
        Assert.Equal(new object[] { false, false, true }, Enumerable.Range(0, 3).Select(i => extension.Tile[$"Mode.{i}.On"]));
    }
}

/*
 * Tests the support helpers: SOLNOTECAnalog stepping, ramping, clamping and scaling,
 * SOLNOTECCopy's byte-to-character mapping and hex escapes, and SOLNOTECDump's hex formatting.
 */
using SOLNOTEC.Support;
using Xunit;

public class SupportTests
{
    static (SOLNOTECAnalog analog, List<ushort> seen) analog(ushort max)
    {
        var analog = new SOLNOTECAnalog { Max = max, startTimer = 500, incrementTimer = 20 };
        var seen = new List<ushort>();
        analog.onAnalog += v => { lock (seen) seen.Add(v); };
        return (analog, seen);
    }

    [Fact]
    public void Raise_and_Lower_step_while_held_stop_on_release_and_at_the_limits()
    {
        var (a, seen) = analog(1000);
        a.Raise(true);
        // Raise(true) steps from 0 to 1 at once, before any timer fires.
        Assert.Equal(new ushort[] { 1 }, seen);
        Assert.True(SpinWait.SpinUntil(() => a.uShortValue > 5, 15000));
        a.Raise(false);
        ushort held = a.uShortValue;
        Thread.Sleep(200);
        Assert.Equal(held, a.uShortValue);
        // The last value reported matches the value held at release.
        lock (seen) Assert.Equal(held, seen.Last());

        a.Lower(true);
        // Lower(true) also steps once straight away.
        Assert.Equal(held - 1, a.uShortValue);
        Assert.True(SpinWait.SpinUntil(() => a.uShortValue < held - 5, 15000));
        a.Lower(false);

        // Setting Max to the current value makes Raise stay put.
        a.Max = a.uShortValue;
        a.Raise(true);
        Thread.Sleep(200);
        Assert.Equal(a.Max, a.uShortValue);
    }

    [Fact]
    public void Ramp_moves_to_its_target_and_stops_there()
    {
        var (a, seen) = analog(100);
        a.Ramp(20);
        Assert.True(SpinWait.SpinUntil(() => a.uShortValue == 20, 15000));
        Thread.Sleep(500);
        Assert.Equal(20, a.uShortValue);
        lock (seen) Assert.Equal(20, seen.Last());
    }

    [Fact]
    public void updateAnalog_sets_the_value_and_raises_onAnalog()
    {
        var (a, seen) = analog(100);
        a.updateAnalog(42);
        Assert.Equal(42, a.uShortValue);
        Assert.Equal(new ushort[] { 42 }, seen);
    }

    [Fact]
    public void Analog_conversions_clamp_and_round()
    {
        // Percent to 0..65535: -5 clamps to 0, and both 100 and 150 give 65535.
        Assert.Equal(new ushort[] { 0, 32900, 65535, 65535 }, new[] { -5, 50, 100, 150 }.Select(SOLNOTECAnalog.ToCrestron));
        // Back to percent: 329 gives 1 and 65142 gives 99.
        Assert.Equal(new ushort[] { 0, 1, 99, 100 }, new ushort[] { 0, 329, 65142, 65535 }.Select(SOLNOTECAnalog.FromCrestron));
        Assert.Equal(50, SOLNOTECAnalog.Scale(5, 0, 10, 0, 100));
        // When the input range is empty (3 to 3), the result is the output minimum, 7.
        Assert.Equal(7, SOLNOTECAnalog.Scale(5, 3, 3, 7, 9));
        var a = new SOLNOTECAnalog { Min = 10, Max = 20 };
        // With Min 10 and Max 20, steps of one clamp at the limits: 15 goes to 16, 20 stays 20, 15
        // goes to 14 and 10 stays 10.
        Assert.Equal(new ushort[] { 16, 20, 14, 10 }, new[] { a.IncrementCrestron(15), a.IncrementCrestron(20), a.DecrementCrestron(15), a.DecrementCrestron(10) });
    }

    [Fact]
    public void Copy_maps_bytes_and_chars_one_to_one_and_decodes_hex_escapes()
    {
        Assert.Equal("A\u00ff", SOLNOTECCopy.BytesToString(new byte[] { 0x41, 0xff }));
        Assert.Equal(new byte[] { 0x41, 0xff }, SOLNOTECCopy.StringToBytes("A\u00ff"));
        Assert.Equal("", SOLNOTECCopy.BytesToString(null));
        Assert.Empty(SOLNOTECCopy.StringToBytes(null));
        // \x followed by two hex digits becomes that character, so \x41 gives A and \x4a gives J.
        Assert.Equal("aAJb", SOLNOTECCopy.ToBinaryString(@"a\x41\x4ab"));
        // An escape with a non-hex or missing digit stays as text.
        Assert.Equal(@"\xZ1 \x4", SOLNOTECCopy.ToBinaryString(@"\xZ1 \x4"));
    }

    [Fact]
    public void Dump_writes_two_hex_digits_a_byte_and_breaks_after_20()
    {
        Assert.Equal("RX: 01 AB", SOLNOTECDump.Hex("RX: ", new byte[] { 1, 0xab }));
        // After 20 bytes comes CRLF, so 21 bytes give twenty "00" then the 21st on a new line; a
        // null prefix counts as empty.
        Assert.Equal(string.Join(" ", Enumerable.Repeat("00", 20)) + "\r\n00", SOLNOTECDump.Hex(null, new byte[21]));
        Assert.Equal("RX: ", SOLNOTECDump.Hex("RX: ", new byte[0]));
    }
}

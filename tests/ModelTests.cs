/*
 * Unit tests that need no media files or processes: byte-size formatting, stripping of screen
 * device names, the set of HotkeyType values and their equality, and the text summary of an
 * EncodingParams with its paths left unset.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Reflection;
using AlvaTec.Models;
using Schirmvideo.Helper;
using Schirmvideo.Model;
using Xunit;

namespace Schirmvideo.Tests;

public class ModelTests {

    [Theory]
    [InlineData(1023L, "1023 B")]
    [InlineData(1024L, "1.00 KB")]
    [InlineData(1610612736L, "1.50 GB")]
    public void ByteSizeShowsBytesWithoutDecimalsAndLargerUnitsWithTwo(long bytes, string expected) {
        // 1610612736 is 1.5 × 1024³, so the units step by 1024. The invariant culture fixes the
        // decimal point to ".".
        Assert.Equal(expected, DataSizeHelper.ByteSizeToString(bytes, 2, NumberFormatInfo.InvariantInfo));
    }

    [Fact]
    public void ScreenDeviceNameLosesSlashesAndDots() {
        var screen = new ScreenDeviceModel(@"\\.\DISPLAY1", @"\\.\DISPLAY1", new Rectangle(0, 0, 1920, 1080), true);

        Assert.Equal("DISPLAY1", screen.Name);
    }

    [Fact]
    public void GetAllGivesTheFourHotkeys() {
        // Ordering by Id makes the comparison independent of the order in which GetAll returns the
        // values.
        Assert.Equal(new[] { HotkeyType.ToggleWebcam, HotkeyType.StartStopRecording, HotkeyType.ToggleRecording,
                             HotkeyType.ToggleMiniCaptureWidget },
            AlvaTecEnumeration.GetAll<HotkeyType>().OrderBy(h => h.Id));
    }

    [Fact]
    public void EnumerationEqualityGoesByTypeAndId() {
        // The same id as ToggleWebcam but a different name and key, created through the non-public
        // constructor.
        var renamedWebcam = (HotkeyType)Activator.CreateInstance(typeof(HotkeyType),
            BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { 1, "Renamed", "Other.Key" }, null);

        Assert.True(HotkeyType.ToggleWebcam.Equals(renamedWebcam));
        Assert.False(HotkeyType.ToggleWebcam.Equals(HotkeyType.StartStopRecording));
        // The same id and the same strings as ToggleWebcam, but a different type, so the two are
        // not equal.
        Assert.False(HotkeyType.ToggleWebcam.Equals(new OtherEnumeration(1)));
    }

    [Fact]
    public void EncodingParamsSummaryCopesWithMissingPaths() {
        // Only FramesPerSecond is set, so every path stays null.
        var lines = new EncodingParams { FramesPerSecond = 30 }.ToString()
                                                               .Split(Environment.NewLine);

        Assert.Contains("OutputDirectory:  (False)", lines);
        Assert.Contains("OutputFileName: N/A", lines);
        Assert.Contains("InputPath:  (False)", lines);
        Assert.Contains("FPS: 30", lines);
        Assert.DoesNotContain(lines, line => line.StartsWith("ApplyWaterMark"));
    }

    private class OtherEnumeration(int id) : AlvaTecEnumeration(id, "ToggleWebcamKeyBinding", "Schirmvideo.ToggleWebcam");
}

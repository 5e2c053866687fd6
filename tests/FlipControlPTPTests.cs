/*
 * Tests the service and touchpad detection against device tables written to temporary files, one
 * device per line. The service test starts the form's service and polls until a client channel
 * answers. It then checks that switching the touchpad rewrites only the touchpad's own line.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using FlipControlPTP;
using StaticTools;
using Xunit;

public class FlipControlPTPTests
{
    /// <summary>
    /// PTP holds the compatible ID that CheckSupportPTPDevice looks for, padded with spaces so it
    /// sits between the hardware ID and the state.
    /// </summary>
    const string Touchpad = @"HID\VID_06CB&PID_CD64&COL02", PTP = " HID_DEVICE_UP:000D_U:0005 ";
    const string Mouse = "MOUSE HID_DEVICE_UP:0001_U:0002 Started";

    static string UseTable(params string[] lines)
    {
        string path = Path.GetTempFileName();
        File.WriteAllLines(path, lines);
        // PNPUTIL_DEVICES is process-wide, so each call replaces the table chosen by the previous
        // one.
        Environment.SetEnvironmentVariable("PNPUTIL_DEVICES", path);
        return path;
    }

    [Fact]
    public void ServiceSwitchesTheTouchpadAlone()
    {
        string[] devices = { Touchpad + PTP + "Started", Mouse };
        string table = UseTable(devices);
        Assert.Throws<InvalidOperationException>(() => Program.FlipControlPTPForm.Stop());
        Program.FlipControlPTPForm.Start();
        var factory = new ChannelFactory<IFlipPTPServer>(new BasicHttpBinding(), "http://localhost:8733/FlipPTPServer");
        IFlipPTPServer client = null;
        // Tries up to 50 times, 200 ms apart, while the service starts. The filter stops catching
        // at i = 50, so the 51st failure fails the test.
        for (int i = 0; client == null; i++)
        {
            try { client = factory.CreateChannel(); Assert.True(client.Initial()); }
            catch (CommunicationException) when (i < 50) { client = null; Thread.Sleep(200); }
        }
        Assert.True(client.SetPTPStatus(Touchpad, false));
        Assert.Equal(new[] { Touchpad + PTP + "Disabled", Mouse }, File.ReadAllLines(table));
        Assert.True(client.SetPTPStatus(Touchpad, true));
        // A mere prefix of the touchpad ID must not match, so this call fails and the table stays
        // as first written.
        Assert.False(client.SetPTPStatus(@"HID\VID_06CB", false));
        Assert.Equal(devices, File.ReadAllLines(table));
        Program.FlipControlPTPForm.Stop();
    }

    [Fact]
    public void ServiceOpensOnlyWithAPrecisionTouchpad()
    {
        UseTable(Touchpad + PTP + "Disabled", Mouse);
        Assert.True(Tools.CheckSupportPTPDevice());
        UseTable(Mouse);
        Assert.False(Tools.CheckSupportPTPDevice());
    }
}

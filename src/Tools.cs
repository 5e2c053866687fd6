/*
 * Queries and toggles devices by running the pnputil tool with its output redirected.
 * CheckSupportPTPDevice lists the device IDs of the HID class and searches that text for one
 * compatible ID. DeviceHelper builds an enable or disable command for a single hardware ID and
 * counts it as a success only when pnputil exits with code 0.
 */
using System;
using System.Diagnostics;

namespace StaticTools
{
    public static class Tools
    {
        /// <summary>
        /// This class GUID is placed inside braces in the pnputil /class arguments, where
        /// Guid.ToString gives the hyphenated lowercase form.
        /// </summary>
        public static readonly Guid HIDGUID = new Guid("745a17a0-74d3-11d0-b6fe-00a0c90f57da");

        // every precision touchpad, enabled or not, has this compatible ID
        public static bool CheckSupportPTPDevice()
        {
            RunPnputil("/enum-devices /class {" + HIDGUID + "} /ids", out string output);
            return output.Contains("HID_DEVICE_UP:000D_U:0005");
        }

        internal static int RunPnputil(string arguments, out string output)
        {
            ProcessStartInfo info = new ProcessStartInfo("pnputil", arguments) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true };
            using (Process process = Process.Start(info))
            {
                // The output is read to the end before WaitForExit, because waiting first could
                // stall once the redirected pipe buffer fills.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }

    public static class DeviceHelper
    {
        public static bool SetDeviceEnabledByHardwareID(Guid classGuid, string hardwareID, bool enable)
        {
            string command = enable ? "/enable-device" : "/disable-device";
            return Tools.RunPnputil(command + " /deviceid \"" + hardwareID + "\" /class {" + classGuid + "}", out _) == 0;
        }
    }
}

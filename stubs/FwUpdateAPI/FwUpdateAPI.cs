/*
 * Stand-in for the FwUpdateAPI library, which reaches a real Thunderbolt controller through WMI and
 * can't be had here. It holds only the members that Detect calls and answers for one controller;
 * a real machine uses the real library in its place.
 */
using System.Collections.Generic;

namespace FwUpdateAPI
{
    /// <summary>
    /// A Thunderbolt device; Utilities reads its build ID.
    /// </summary>
    public class SdkTbtBase
    {
        internal string BuildId;
    }

    /// <summary>
    /// A Thunderbolt host controller.
    /// </summary>
    public class SdkTbtController : SdkTbtBase
    {
        /// <summary>
        /// The controllers that WMI lists, keyed by their names: here always the one stand-in
        /// controller.
        /// </summary>
        public static Dictionary<string, SdkTbtController> GetControllersFromWmi()
        {
            var controllers = new Dictionary<string, SdkTbtController>();
            controllers.Add("Thunderbolt Controller", new SdkTbtController { BuildId = "Build45" });
            return controllers;
        }
    }

    public static class Utilities
    {
        /// <summary>
        /// Wakes the controller so that it can be queried; the stand-in controller is always awake.
        /// </summary>
        public static bool WakeTbtController(SdkTbtBase device)
        {
            return true;
        }

        /// <summary>
        /// The controller's build ID; its two-digit build number stands at index 5 and 6.
        /// </summary>
        public static string GetCurrentBuildId(SdkTbtBase device)
        {
            return device.BuildId;
        }
    }

    /// <summary>
    /// The texts that Detect shows in its message boxes.
    /// </summary>
    public static class Resources
    {
        public const string NoControllerStringPart0 = "No Thunderbolt controller was found.";
        public const string NoDeviceStringPart1 = "Make sure that the Thunderbolt controller is powered on and its driver is installed.";
        public const string NoDeviceStringPart2GUI = "Press OK to search again, or Cancel to give up.";
        public const string MessageBoxCaption = "Thunderbolt Firmware Check";
        public const string SWNotInstalled = "The Thunderbolt software is not installed on this system.";
    }
}

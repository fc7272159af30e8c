/*
 * Turns device records into nested, brace-delimited text blocks for the log.
 * PrepareDetailedInfoAboutDeviceBundles has GetDeviceDataBundleDetailedInfo combine one device
 * block and two INF blocks per bundle. AddStringAtBeginningForEachLine re-indents each layer, so
 * every nesting level adds two spaces. PrepareDetailedInfoAboutDevices writes a separate, flatter
 * format for plain devices that also includes the version. Both public methods log any exception
 * and return an empty string rather than throwing.
 */
using Installer.Core.Managers.DeviceOperation.OperationTypes.Driver.DriverBehaviourSelector.SelectorBase.CompatibilityValidator;
using Installer.Core.Models;
using Installer.Core.Models.DeviceReader.Devices;
using Installer.Core.Models.InfReader.InfFiles;
using Installer.Core.Utilities.Logging;
using System;
using System.Collections.Generic;
using System.Text;

namespace Installer.Core.Utilities
{
    public static class DeviceDataBundleDetailsPreparer
    {
        /// <summary>
        /// Null items in the sequence are skipped. A null sequence, or any exception while
        /// formatting a bundle (for example a bundle whose Device is null), discards the text built
        /// so far and yields an empty string.
        /// </summary>
        public static string PrepareDetailedInfoAboutDeviceBundles(
            IEnumerable<DeviceDataBundle> deviceBundles, 
            string header)
        {
            try
            {
                // This is thrown inside the try, so the catch below logs it and the caller gets an
                // empty string, not an exception.
                if (deviceBundles is null)
                {
                    throw new ArgumentNullException(nameof(deviceBundles));
                }

                // For header "H:" the builder starts as "\n\nH:\n{" plus a newline, so the opening
                // brace sits on its own line under the header.
                StringBuilder detailedInfo = new StringBuilder("\n\n" + header);
                detailedInfo.AppendLine("\n{");

                foreach (DeviceDataBundle deviceBundle in deviceBundles)
                {
                    if (deviceBundle != null)
                    {
                        string detailedDeviceInfo = GetDeviceDataBundleDetailedInfo(deviceBundle);
                        // Shifts the whole bundle block, including its braces, two spaces right so
                        // that it nests inside the outer braces.
                        detailedDeviceInfo = AddStringAtBeginningForEachLine(detailedDeviceInfo, "  ");

                        detailedInfo.Append(detailedDeviceInfo);
                    }
                }

                detailedInfo.AppendLine("}");

                return detailedInfo.ToString();
            }
            catch (Exception exc)
            {
                Logger.Exception(exc, "Something went wrong while preparing detailed info about devices.");
            }

            return String.Empty;
        }

        /// <summary>
        /// Unlike the bundle format, the header and "{" share one line and each device's fields sit
        /// four spaces in. The closing "}" follows the last device block with no newline, so an
        /// empty sequence gives a newline, the header and "{}".
        /// </summary>
        public static string PrepareDetailedInfoAboutDevices(this IEnumerable<IDevice> devices, string header)
        {
            try
            {
                if (devices is null)
                {
                    throw new ArgumentNullException(nameof(devices));
                }

                StringBuilder detailedInfo = new StringBuilder();
                detailedInfo.AppendLine();
                detailedInfo.Append(header);
                detailedInfo.Append('{');

                foreach (IDevice device in devices)
                {
                    if (device != null)
                    {
                        detailedInfo.AppendLine();
                        detailedInfo.Append("  {");
                        detailedInfo.AppendLine();

                        detailedInfo.AppendLine("    Device detected: " + (device.DisplayName ?? "NULL"));
                        detailedInfo.AppendLine("    Version: " + (device.Version ?? "NULL"));
                        detailedInfo.AppendLine("    Device Instance Path: " + (device.DeviceInstancePath ?? "NULL"));
                        detailedInfo.AppendLine("    Device manufacturer: " + (device.Manufacturer ?? "NULL"));

                        detailedInfo.Append("  }");
                    }
                }

                detailedInfo.Append('}');

                return detailedInfo.ToString();
            }
            catch (Exception exc)
            {
                Logger.Exception(exc, "Something went wrong while preparing detailed info about devices.");
            }

            return String.Empty;
        }

        private static string GetDeviceDataBundleDetailedInfo(DeviceDataBundle dataBundle)
        {
            StringBuilder bundleDetailedInfo = new StringBuilder();

            // Each part already ends with a newline, so the AppendLine calls below leave a blank
            // line after it. The caller's re-indent then drops those blank lines.
            string deviceDetailedInfo = GetDeviceDetailedInfo(dataBundle.Device);
            string infUsedByDeviceDetailedInfo = GetInfFileDetailedInfo(
                dataBundle.Device,
                dataBundle.InfUsedByDevice,
                "Matching Driver Store INF:");
            string matchingInstallerInfDetailedInfo = GetInfFileDetailedInfo(
                dataBundle.Device,
                dataBundle.MatchingInstallerInf,
                "Matching Installer INF:");

            // With the two spaces the caller adds later, a field such as "Device name" ends up six
            // spaces in: two from GetDeviceDetailedInfo, two here and two in the caller.
            deviceDetailedInfo = AddStringAtBeginningForEachLine(deviceDetailedInfo, "  ");
            infUsedByDeviceDetailedInfo = AddStringAtBeginningForEachLine(infUsedByDeviceDetailedInfo, "  ");
            matchingInstallerInfDetailedInfo = AddStringAtBeginningForEachLine(matchingInstallerInfDetailedInfo, "  ");

            bundleDetailedInfo.AppendLine("{");
            bundleDetailedInfo.AppendLine(deviceDetailedInfo);
            bundleDetailedInfo.AppendLine(infUsedByDeviceDetailedInfo);
            bundleDetailedInfo.AppendLine(matchingInstallerInfDetailedInfo);
            bundleDetailedInfo.AppendLine("}");

            return bundleDetailedInfo.ToString();
        }

        private static string GetDeviceDetailedInfo(IDevice device)
        {
            StringBuilder deviceDetailedInfoBuilder = new StringBuilder();

            deviceDetailedInfoBuilder.AppendLine("Device");
            deviceDetailedInfoBuilder.AppendLine("{");
            deviceDetailedInfoBuilder.AppendLine("  Device name: " + (device.DisplayName ?? "NULL"));
            deviceDetailedInfoBuilder.AppendLine("  Device instance path: " + (device.DeviceInstancePath ?? "NULL"));
            deviceDetailedInfoBuilder.AppendLine("  Device manufacturer: " + (device.Manufacturer ?? "NULL"));
            deviceDetailedInfoBuilder.AppendLine("}");

            return deviceDetailedInfoBuilder.ToString();
        }

        private static string GetInfFileDetailedInfo(IDevice device, IInfFile infFile, string header)
        {
            // A missing INF collapses to a single line, such as Matching Installer INF: "NULL",
            // with no trailing newline. Re-indenting adds the prefix and the newline.
            if (infFile is null)
            {
                return (header + " \"NULL\"");
            }

            // CompatibilityValidationManager looks up the models entry that matches this device in
            // the INF. It is printed with ToString, or as NULL when none comes back.
            Models.InfReader.Sections.Models.ModelsEntry matchingModelsEntry = new CompatibilityValidationManager(device)
                .MatchingModelsEntryForDevice(infFile);

            StringBuilder infFileDetailedInfoBuilder = new StringBuilder();

            infFileDetailedInfoBuilder.AppendLine(header);
            infFileDetailedInfoBuilder.AppendLine("{");
            infFileDetailedInfoBuilder.AppendLine("  INF file path: \"" + (infFile?.InfFilePath ?? "NULL") + "\"");
            infFileDetailedInfoBuilder.AppendLine("  INF file version: \"" + (infFile?.Version?.ToString() ?? "NULL") + "\"");
            infFileDetailedInfoBuilder.AppendLine("  Matching models entry for device: \"" + (matchingModelsEntry?.ToString() ?? "NULL") + "\"");
            infFileDetailedInfoBuilder.AppendLine("}");

            return infFileDetailedInfoBuilder.ToString();
        }

        /// <summary>
        /// Splits only on Environment.NewLine, drops every empty piece (including the one after a
        /// trailing newline) and ends each kept line with a newline. For example, where the newline
        /// is "\r\n", "A\r\n\r\nB\r\n" with "  " becomes "  A\r\n  B\r\n".
        /// </summary>
        private static string AddStringAtBeginningForEachLine(string baseStr, string addAtBeginningStr)
        {
            string[] strSplit = baseStr.Split(Environment.NewLine, StringSplitOptions.None);
            StringBuilder builder = new StringBuilder();

            foreach (string str in strSplit)
            {
                if (!String.IsNullOrEmpty(str))
                {
                    builder.AppendLine(addAtBeginningStr + str);
                }
            }

            return builder.ToString();
        }
    }
}

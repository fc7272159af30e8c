/*
 * Condition on whether a graphics, HDMI or HD audio driver is present on the system. Each driver
 * type is turned into search phrases, and the lookup itself is done by SystemDriversBrowser each
 * time the condition is evaluated.
 */
using Installer.Core.Utilities;

namespace Installer.Core.Managers.DeviceOperation.ConditionTypes
{
    public class DriverIsInstalledCondition : Condition
    {
        private readonly DriverType _driverType;

        public enum DriverType
        {
            Gfx,
            Hdmi,
            HdAudio
        }

        private DriverIsInstalledCondition(DriverType driverType, bool isNegativeTest = false) : base(isNegativeTest)
        {
            _driverType = driverType;
        }

        public static DriverIsInstalledCondition DriverIsInstalled(DriverType driverType)
        {
            return new DriverIsInstalledCondition(driverType);
        }

        public override string ToString() =>
            IsNegativeTest ? $"The \"{_driverType}\" driver is NOT installed" : $"The \"{_driverType}\" driver is installed";

        protected override bool IsPositiveConditionSatisfied()
        {
            // Each driver type maps to the phrases handed to the lookup, and HdAudio accepts
            // either of its two phrases. An enum value outside the three named ones, such as a
            // cast integer, yields false.
            return _driverType switch
            {
                DriverType.Gfx => IsDriverInstalled("igfx"),
                DriverType.Hdmi => IsDriverInstalled("HDMI"),
                DriverType.HdAudio => IsDriverInstalled("High Definition Audio", "HDAUDIO"),
                _ => false,
            };
        }

        /// <summary>
        /// Because of params, a caller can pass one phrase or several, and they reach the lookup as
        /// a single array.
        /// </summary>
        private static bool IsDriverInstalled(params string[] allowedDriverPhrases)
        {
            return SystemDriversBrowser.IsDriverInstalled(allowedDriverPhrases);
        }
    }
}

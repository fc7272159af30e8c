/*
 * Condition on the bitness of the operating system. It compares the expected value with
 * Environment.Is64BitOperatingSystem, which reports the OS rather than the current process.
 */
using System;

namespace Installer.Core.Managers.DeviceOperation.ConditionTypes
{
    public class OperatingSystemArchitectureCondition : Condition
    {
        private readonly SystemArchitecture _expectedArchitecture;

        /// <summary>
        /// The enum is private, so only the two factories can choose the expected architecture.
        /// </summary>
        private enum SystemArchitecture
        {
            System32Bit,
            System64Bit
        }

        private OperatingSystemArchitectureCondition(SystemArchitecture expectedArchitecture, bool isNegativeTest = false) : base(isNegativeTest)
        {
            _expectedArchitecture = expectedArchitecture;
        }

        public static OperatingSystemArchitectureCondition Is32BitSystem()
        {
            return new OperatingSystemArchitectureCondition(SystemArchitecture.System32Bit);
        }

        public static OperatingSystemArchitectureCondition Is64BitSystem()
        {
            return new OperatingSystemArchitectureCondition(SystemArchitecture.System64Bit);
        }

        /// <summary>
        /// The == binds tighter than ^, so this is IsPositiveTest XOR (expected is 32-bit). A
        /// positive 64-bit check gives true ^ false and prints 64-bit, and a positive 32-bit check
        /// gives true ^ true and prints 32-bit.
        /// </summary>
        public override string ToString() =>
            IsPositiveTest ^ _expectedArchitecture == SystemArchitecture.System32Bit
                ? "The operating system is 64-bit"
                : "The operating system is 32-bit";

        protected override bool IsPositiveConditionSatisfied() => GetCurrentSystemArchitecture() == _expectedArchitecture;

        private static SystemArchitecture GetCurrentSystemArchitecture()
        {
            var is64Bit = Environment.Is64BitOperatingSystem;
            return is64Bit ? SystemArchitecture.System64Bit : SystemArchitecture.System32Bit;
        }
    }
}

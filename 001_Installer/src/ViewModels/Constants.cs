/*
 * Fallback values for GeneralViewModel when the current language resources give no usable setting,
 * plus two tuning values: a benchmark limit read as milliseconds and an interval in seconds.
 */
using System.Windows;
using Installer.Core.Resources.Languages;
using Installer.Resources;

namespace Installer.ViewModels
{
    public static class Constants
    {
        /// <summary>
        /// Each expression-bodied property returns its literal on every read; GeneralViewModel
        /// returns these when a language value is empty or cannot be parsed.
        /// </summary>
        public static bool DefaultIsRightToLeft => false;
        public static int DefaultComponentsListFontSize => 12;
        public static int DefaultLoadingStepFontSize => 16;
        public static int DefaultControlsFontSize => 14;
        public static int DefaultDescriptionFontSize => 14;
        public static int DefaultHeaderFontSize => 18;
        public static int DefaultInstallerNameFontSize => 18;
        public static int DefaultUniversalDialogBoxCaptionFontSize => 16;
        public static int DefaultUniversalDialogBoxControlsFontSize => 13;
        public static int DefaultUniversalDialogBoxDescriptionFontSize => 14;
        public static int DefaultUniversalDialogBoxHeaderFontSize => 18;
        public static int DefaultTermsAndConditionsFontSize => 13;
        public static int DefaultConsentHeaderFontSize => 16;
        public static int DefaultConsentDescriptionFontSize => 13;
        public static string DefaultFontFamilyName => "IntelClear_Rg";

        /// <summary>
        /// Read as milliseconds by GeneralViewModel.LowPerformancePlatform: a benchmark result
        /// above 160 ms marks the platform as low performance, and the background video is then not
        /// played.
        /// </summary>
        public static int MinCpuPerformanceCounterScoreToDisplayVideoOnBackground => 160;

        public static int AdvertsChangeIntervalInSeconds => 7;
    }
}

/*
 * Pack URIs for the UI's images, background video and verbal advert JSON; each property builds a
 * new Uri on every read.
 */
using System;

namespace Installer.Resources
{
    public static class ResourcesConstants
    {
        public static Uri IntelIcon => new("pack://application:,,,/Resources/Images/Icons/intelIcon.ico");
        public static Uri CheckboxCheckedImg => new("pack://application:,,,/Resources/Images/Checkbox.png");
        public static Uri CloseWhiteCrossImg => new("pack://application:,,,/Resources/Images/WhiteCrossIcon.png");
        public static Uri RedCrossImg => new("pack://application:,,,/Resources/Images/RedCrossIcon.png");
        public static Uri SmallIntelLogoImg => new("pack://application:,,,/Resources/Images/logo-energyblue-white-92x36px.png");
        public static Uri BigIntelLogoImg => new("pack://application:,,,/Resources/Images/unboxed_energyblue_white_175px.png");
        public static Uri StaticBackgroundImg => new("pack://application:,,,/Resources/Images/Smoke.png");
        /// <summary>
        /// The siteoforigin authority resolves against the application's launch location instead of
        /// compiled resources, so the video must exist as a file under Resources/Images there.
        /// </summary>
        public static Uri BackgroundVideo => new("pack://siteoforigin:,,,/Resources/Images/SmokeV3.mp4");
        public static Uri VerbalAdvertsJson => new("pack://application:,,,/Resources/Advertisement/Verbal/Advertisement.json");
    }
}

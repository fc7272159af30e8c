/*
 * Singleton serving window-wide display values to the installer views: text direction and font
 * sizes read from the current language strings with fallbacks from Constants, a cached font
 * family, lazily loaded images and the background video player. The constructor subscribes to the
 * language resource provider's DataChanged, whose handler re-notifies the language-dependent
 * properties, and then opens the background video. Callers start playback only when
 * LowPerformancePlatform is false. When the video ends it is rewound and replayed, and the first
 * playback failure replaces the player with a fresh one.
 */
using Installer.Helpers;
using Installer.Models.Multilingualism;
using Installer.Core.Resources.Languages;
using Installer.Resources;
using Installer.Utilities;
using Installer.Utilities.AppStartupOperationManager.OtherOperations;
using Installer.Utilities.CommandLineArgsParser;
using System.ComponentModel;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Installer.ViewModels
{
    public class GeneralViewModel : SingletonBase<GeneralViewModel>
    {
        /// <summary>
        /// Raised through OnPropertyChanged for the language-dependent values and for a replaced
        /// media player.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private FontFamily _defaultFontFamily;
        /// <summary>
        /// Replaced by InitializeMediaPlayer on construction and again after the first playback
        /// failure.
        /// </summary>
        private MediaPlayer _bgMediaPlayer = null;
        private BitmapImage _installerIcon;
        private BitmapImage _checkBoxCheckedImg;
        private BitmapImage _staticBackgroundImg;
        private BitmapImage _closeWhiteCrossIcon;
        private BitmapImage _redCrossIcon;
        private BitmapImage _bigIntelLogo;
        private BitmapImage _smallIntelLogo;
        /// <summary>
        /// Null until LowPerformancePlatform is first read; after that it holds the benchmark
        /// verdict for the rest of the run.
        /// </summary>
        private bool? _lowPerformancePlatform = null;
        /// <summary>
        /// Set on the first MediaFailed so that a failure of the replacement player does not
        /// trigger another rebuild.
        /// </summary>
        private bool _mediaPlayerReinitialized = false;

        #region Constructors
        /// <summary>
        /// Subscribing here ties this singleton's notifications to every later language switch; the
        /// player is opened but not started.
        /// </summary>
        public GeneralViewModel()
        {
            LanguageResources.ResourceProvider.DataChanged += ResourceProvider_DataChanged;
            InitializeMediaPlayer();
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Only the strings "0" and "1" are honoured: "1" gives true and "0" gives false. Anything
        /// else, such as an empty value or "true", falls back to Constants.DefaultIsRightToLeft.
        /// The value is read from the resources again on each get.
        /// </summary>
        public bool IsRightToLeft
        {
            get
            {
                if (!string.IsNullOrEmpty(Lang.Properties_IsRightToLeft) &&
                    (Lang.Properties_IsRightToLeft == "0" || Lang.Properties_IsRightToLeft == "1"))
                {
                    return Lang.Properties_IsRightToLeft != "0";
                }
                else return Constants.DefaultIsRightToLeft;
            }
        }


        /// <summary>
        /// Parses the language value with double.TryParse, which uses the current culture. A value
        /// that parses, for example "11", gives 11, while an empty or unparsable value gives the
        /// Constants default, here 12. The font size properties below follow the same
        /// parse-or-default rule, each with its own key and default.
        /// </summary>
        public double ComponentsListFontSize
        {
            get
            {
                if (!string.IsNullOrEmpty(Lang.Properties_ComponentsListFontSize) &&
                    double.TryParse(Lang.Properties_ComponentsListFontSize,
                    out var fontSize))
                {
                    return fontSize;
                }
                else return Constants.DefaultComponentsListFontSize;
            }
        }

        public double LoadingStepFontSize
        {
            get
            {
                if (!string.IsNullOrEmpty(Lang.Properties_LoadingStepFontSize) &&
                    double.TryParse(Lang.Properties_LoadingStepFontSize,
                    out var fontSize))
                {
                    return fontSize;
                }
                else return Constants.DefaultLoadingStepFontSize;
            }
        }

        public double ControlsFontSize
        {
            get
            {
                if (!string.IsNullOrEmpty(Lang.Properties_ControlsFontSize) &&
                    double.TryParse(Lang.Properties_ControlsFontSize,
                    out var fontSize))
                {
                    return fontSize;
                }
                else return Constants.DefaultControlsFontSize;
            }
        }

        public double DescriptionFontSize
        {
            get
            {
                if (!string.IsNullOrEmpty(Lang.Properties_DescriptionFontSize) &&
                    double.TryParse(Lang.Properties_DescriptionFontSize,
                    out var fontSize))
                {
                    return fontSize;
                }
                else return Constants.DefaultDescriptionFontSize;
            }
        }

        public double HeaderFontSize
        {
            get
            {
                if (!string.IsNullOrEmpty(Lang.Properties_HeaderFontSize) &&
                    double.TryParse(Lang.Properties_HeaderFontSize,
                    out var fontSize))
                {
                    return fontSize;
                }
                else return Constants.DefaultHeaderFontSize;
            }
        }

        public double InstallerNameFontSize
        {
            get
            {
                if (!string.IsNullOrEmpty(Lang.Properties_InstallerNameFontSize) &&
                    double.TryParse(Lang.Properties_InstallerNameFontSize,
                    out var fontSize))
                {
                    return fontSize;
                }
                else return Constants.DefaultInstallerNameFontSize;
            }
        }
        /// <summary>
        /// Reads the universal dialog box caption size key and falls back to 16 when that value is
        /// empty or unparsable.
        /// </summary>
        public double DialogInstallerNameFontSize
        {
            get
            {
                if (!string.IsNullOrEmpty(Lang.Properties_UniversalDialogBox_CaptionFontSize) &&
                    double.TryParse(Lang.Properties_UniversalDialogBox_CaptionFontSize,
                    out var fontSize))
                {
                    return fontSize;
                }
                else return Constants.DefaultUniversalDialogBoxCaptionFontSize;
            }
        }
        public double DialogBoxHeaderFontSize
        {
            get
            {
                if (!string.IsNullOrEmpty(Lang.Properties_UniversalDialogBox_HeaderFontSize) &&
                    double.TryParse(Lang.Properties_UniversalDialogBox_HeaderFontSize,
                    out var fontSize))
                {
                    return fontSize;
                }
                else return Constants.DefaultUniversalDialogBoxHeaderFontSize;
            }
        }
        public double DialogBoxDescriptionFontSize
        {
            get
            {
                if (!string.IsNullOrEmpty(Lang.Properties_UniversalDialogBox_DescriptionFontSize) &&
                    double.TryParse(Lang.Properties_UniversalDialogBox_DescriptionFontSize,
                    out var fontSize))
                {
                    return fontSize;
                }
                else return Constants.DefaultUniversalDialogBoxDescriptionFontSize;
            }
        }
        public double DialogBoxControlsFontSize
        {
            get
            {
                if (!string.IsNullOrEmpty(Lang.Properties_UniversalDialogBox_ControlsFontSize) &&
                    double.TryParse(Lang.Properties_UniversalDialogBox_ControlsFontSize,
                    out var fontSize))
                {
                    return fontSize;
                }
                else return Constants.DefaultUniversalDialogBoxControlsFontSize;
            }
        }
        public double TermsAndConditionsFontSize
        {
            get
            {
                if (!string.IsNullOrEmpty(Lang.Properties_TermsAndConditionsFontSize) &&
                    double.TryParse(Lang.Properties_TermsAndConditionsFontSize,
                    out var fontSize))
                {
                    return fontSize;
                }
                else return Constants.DefaultTermsAndConditionsFontSize;
            }
        }

        public double ConsentHeaderFontSize
        {
            get
            {
                if (!string.IsNullOrEmpty(Lang.Properties_ConsentHeaderFontSize) &&
                    double.TryParse(Lang.Properties_ConsentHeaderFontSize,
                    out var fontSize))
                {
                    return fontSize;
                }
                else return Constants.DefaultConsentHeaderFontSize;
            }
        }

        public double ConsentDescriptionFontSize
        {
            get
            {
                if (!string.IsNullOrEmpty(Lang.Properties_ConsentDescriptionFontSize) &&
                    double.TryParse(Lang.Properties_ConsentDescriptionFontSize,
                    out var fontSize))
                {
                    return fontSize;
                }
                else return Constants.DefaultConsentDescriptionFontSize;
            }
        }

        /// <summary>
        /// Resolved on the first read and cached, so a later language change does not alter it. If
        /// FontFamilyReader returns null for the language's font code, a FontFamily built from
        /// Constants.DefaultFontFamilyName is used and cached instead.
        /// </summary>
        public FontFamily DefaultFontFamily
        {
            get
            {
                return _defaultFontFamily ??
                (_defaultFontFamily
                = FontFamilyReader.GetCurrentCultureFontFamily(Lang.Properties_FontFamilyCode)
                ?? new FontFamily(Constants.DefaultFontFamilyName));
            }
        }

        /// <summary>
        /// The setter notifies bindings, so a view holding the player sees the new instance after
        /// InitializeMediaPlayer replaces it.
        /// </summary>
        public MediaPlayer MediaPlayerOfBackground
        {
            get => _bgMediaPlayer;
            set
            {
                _bgMediaPlayer = value;
                OnPropertyChanged(nameof(MediaPlayerOfBackground));
            }
        }

        /// <summary>
        /// Compares the PerformanceCounter benchmark duration with 160 ms from Constants. For
        /// example, 200 ms gives true and 100 ms gives false, and exactly 160 ms gives false
        /// because the test is strictly greater. The benchmark is read only once, on the first get.
        /// </summary>
        public bool LowPerformancePlatform
        {
            get
            {
                if (_lowPerformancePlatform == null)
                {
                    bool result = PerformanceCounter.BenchmarkTestResult >
                        System.TimeSpan.FromMilliseconds(Constants.MinCpuPerformanceCounterScoreToDisplayVideoOnBackground);
                    _lowPerformancePlatform = result;
                    return result;
                }
                return (bool)_lowPerformancePlatform;
            }
        }

        /// <summary>
        /// Each image is created from its resource URI on the first read, and the same instance is
        /// returned afterwards.
        /// </summary>
        public BitmapImage InstallerIcon => _installerIcon ?? (_installerIcon = new BitmapImage(ResourcesConstants.IntelIcon));
        public BitmapImage CheckBoxCheckedImg => _checkBoxCheckedImg ?? (_checkBoxCheckedImg = new BitmapImage(ResourcesConstants.CheckboxCheckedImg));
        public BitmapImage StaticBackgroundImg => _staticBackgroundImg ?? (_staticBackgroundImg = new BitmapImage(ResourcesConstants.StaticBackgroundImg));
        public BitmapImage CloseWhiteCrossIcon => _closeWhiteCrossIcon ?? (_closeWhiteCrossIcon = new BitmapImage(ResourcesConstants.CloseWhiteCrossImg));
        public BitmapImage RedCrossIcon => _redCrossIcon ?? (_redCrossIcon = new BitmapImage(ResourcesConstants.RedCrossImg));
        public BitmapImage BigIntelLogoImg => _bigIntelLogo ?? (_bigIntelLogo = new BitmapImage(ResourcesConstants.BigIntelLogoImg));
        public BitmapImage SmallIntelLogoImg => _smallIntelLogo ?? (_smallIntelLogo = new BitmapImage(ResourcesConstants.SmallIntelLogoImg));
        #endregion

        #region Private Methods
        /// <summary>
        /// Creates a new player, opens the background video and attaches the loop and failure
        /// handlers. It does not start playback, so callers must call Play themselves.
        /// </summary>
        public void InitializeMediaPlayer()
        {
            MediaPlayerOfBackground = new MediaPlayer();
            MediaPlayerOfBackground.Open(ResourcesConstants.BackgroundVideo);
            MediaPlayerOfBackground.MediaEnded += new System.EventHandler(MediaPlayer_MediaEnded);
            MediaPlayerOfBackground.MediaFailed += new System.EventHandler<ExceptionEventArgs>(MediaPlayer_MediaFailed);
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Raises change notifications so bindings re-read these language-dependent values after
        /// the language resources change.
        /// </summary>
        private void ResourceProvider_DataChanged(object sender, System.EventArgs e)
        {
            OnPropertyChanged(nameof(InstallerNameFontSize));
            OnPropertyChanged(nameof(IsRightToLeft));
            OnPropertyChanged(nameof(ComponentsListFontSize));
            OnPropertyChanged(nameof(LoadingStepFontSize));
            OnPropertyChanged(nameof(ControlsFontSize));
            OnPropertyChanged(nameof(DescriptionFontSize));
            OnPropertyChanged(nameof(HeaderFontSize));
            OnPropertyChanged(nameof(DialogBoxControlsFontSize));
            OnPropertyChanged(nameof(DialogBoxDescriptionFontSize));
            OnPropertyChanged(nameof(DialogBoxHeaderFontSize));
            OnPropertyChanged(nameof(DialogInstallerNameFontSize));
        }
        /// <summary>
        /// Rewinding to zero and playing again makes the background video loop without end.
        /// </summary>
        private void MediaPlayer_MediaEnded(object sender, System.EventArgs e)
        {
            //Return to the start
            MediaPlayerOfBackground.Position = System.TimeSpan.Zero;
            MediaPlayerOfBackground.Play();
        }
        /// <summary>
        /// Replaces the failed player once with a newly opened one and starts playing it unless
        /// the platform is low-performance.
        /// </summary>
        private void MediaPlayer_MediaFailed(object sender, System.EventArgs e)
        {
            // Recovery is limited to one attempt: the flag is set before the rebuild, so if the
            // replacement player also fails, this handler returns at once.
            if (_mediaPlayerReinitialized)
                return;
            _mediaPlayerReinitialized = true;
            //Reinitilize
            InitializeMediaPlayer();
            // The replacement player is started only when the platform is not low performance, the
            // same rule the start window applies to the first player.
            if (!LowPerformancePlatform)
                MediaPlayerOfBackground.Play();
        }
        #endregion

    }
}

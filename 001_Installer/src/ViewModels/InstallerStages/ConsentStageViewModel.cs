/*
 * Shows one consent text and lets the user accept or decline it. The constructor looks the consent
 * type up in a static table, copies its header and short text into bindable properties, then runs
 * the details toggle once and hides the details button when no detailed text exists. Accepting
 * builds a PreparingDriversStageViewModel and declining builds a StartStageViewModel; each is
 * handed to MainWindowViewModel.Instance.DisplayStageAsync.
 */
using Installer.Core.Resources.Languages;
using Installer.Models.Enums;
using Installer.Models.InstallationStages;
using Installer.MVVM.Common;
using Installer.Utilities;
using Installer.ViewModels.InstallerStages;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Installer.ViewModels.InstallerStages
{
    public class ConsentStageViewModel : BaseViewModel
    {
        #region Properties
        /// <summary>
        /// Static and shared by every instance, with a single entry; any other ConsentType leaves
        /// the model null, which gives an empty header, empty text and a hidden details button.
        /// </summary>
        private static readonly IDictionary<ConsentType, ConsentStageModel> ConsentDefinitions = new Dictionary<ConsentType, ConsentStageModel>()
        {
            {
                ConsentType.Icip,
                new ConsentStageModel()
                {
                    ConsentHeader = Lang.ConsentView_IcipTextHeader,
                    ConsentText = Lang.ConsentView_IcipText,
                    ConsentDetailedText = Lang.ConsentView_IcipDetailedText,
                }
            },
        };


        /// <summary>
        /// Stays null until SetConsentModel finds the type in ConsentDefinitions, which is why
        /// every later read uses null-conditional access.
        /// </summary>
        private ConsentStageModel? _consentStageModel;
        private string? _consentHeader;

        private string _actualConsentText = string.Empty;
        private string? _detailsBtnText;
        private bool _isShowDetailsBtnVisible;
        #endregion

        public ConsentStageViewModel(ConsentType consentType)
        {
            AcceptCmd = new AsyncCommand(AgreeToTermsAsync);
            DeclineCmd = new AsyncCommand(DisagreeWithTermsAsync);
            DetailsBtnCmd = new RelayCommand(SetDetailsBtn);

            // Order matters: the model must be set before the two calls below read it.
            // DetailsBtnText is still null here, so SetDetailsBtn takes its else branch and sets
            // the show-details label and the short text.
            SetConsentModel(consentType);
            SetDetailsBtn();
            SetDetailsBtnVisibility();
        }

        public override LoadingBarStepType AssignedBarStepType => LoadingBarStepType.Install;

        public IAsyncCommand AcceptCmd { get; }
        public IAsyncCommand DeclineCmd { get; }
        public ICommand DetailsBtnCmd { get; private set; }

        public string? ConsentHeader
        {
            get
            {
                return _consentHeader ?? string.Empty;
            }
            set
            {
                _consentHeader = value;
                OnPropertyChanged(nameof(ConsentHeader));
            }
        }
        public string ActualConsentText
        {
            get
            {
                return _actualConsentText;
            }
            set
            {
                _actualConsentText = value;
                OnPropertyChanged(nameof(ActualConsentText));
            }
        }

        public string? DetailsBtnText
        {
            get
            {
                return _detailsBtnText;
            }
            set
            {
                _detailsBtnText = value;
                OnPropertyChanged(nameof(DetailsBtnText));
            }
        }

        public bool IsShowDetailsBtnVisible
        {
            get
            {
                return _isShowDetailsBtnVisible;
            }
            set
            {
                _isShowDetailsBtnVisible = value;
                OnPropertyChanged(nameof(IsShowDetailsBtnVisible));
            }
        }

        private static async Task AgreeToTermsAsync()
        {
            // The next stage's view model is constructed on a pool thread by Task.Run and only
            // then passed to DisplayStageAsync.
            var prepDriversViewModel = await Task.Run(() => new PreparingDriversStageViewModel()).ConfigureAwait(false);
            await MainWindowViewModel.Instance.DisplayStageAsync(prepDriversViewModel).ConfigureAwait(true);
        }

        private static async Task DisagreeWithTermsAsync()
        {
            var startStageViewModel = await Task.Run(() => new StartStageViewModel(false)).ConfigureAwait(false);
            await MainWindowViewModel.Instance.DisplayStageAsync(startStageViewModel).ConfigureAwait(true);
        }

        /// <summary>
        /// Toggles by comparing the current label ordinally with the show-details label: a match
        /// switches to the hide label and the detailed text, anything else (including the first
        /// null) switches to the show label and the short text. Example: null gives show label and
        /// ConsentText, a click gives hide label and ConsentDetailedText, another click gives the
        /// show label again. An empty text leaves ActualConsentText unchanged while the label still
        /// flips.
        /// </summary>
        private void SetDetailsBtn()
        {
            if (DetailsBtnText?.Equals(Lang.ConsentView_ShowDetailsLabel, StringComparison.Ordinal) == true)
            {
                DetailsBtnText = Lang.Common_HideDetailsLabel;

                if (!string.IsNullOrEmpty(_consentStageModel?.ConsentDetailedText))
                {
                    ActualConsentText = _consentStageModel.ConsentDetailedText;
                }
            }
            else
            {
                DetailsBtnText = Lang.ConsentView_ShowDetailsLabel;

                if (!string.IsNullOrEmpty(_consentStageModel?.ConsentText))
                {
                    ActualConsentText = _consentStageModel.ConsentText;
                }
            }
        }

        private void SetConsentModel(ConsentType consentType)
        {
            // A type missing from the table is ignored, leaving header, text and model at their
            // defaults.
            if (ConsentDefinitions.ContainsKey(consentType))
            {
                _consentStageModel = ConsentDefinitions[consentType];
                if (_consentStageModel != null)
                {
                    ActualConsentText = _consentStageModel.ConsentText;

                    // A null header leaves ConsentHeader unset; its getter then returns an empty
                    // string.
                    if (_consentStageModel.ConsentHeader != null)
                    {
                        ConsentHeader = _consentStageModel.ConsentHeader;
                    }
                }
            }
        }

        private void SetDetailsBtnVisibility()
        {
            // True only when the chosen definition has non-empty detailed text; a null model gives
            // false.
            IsShowDetailsBtnVisible = !string.IsNullOrEmpty(_consentStageModel?.ConsentDetailedText);
        }
    }
}

using Installer.Core.Models.Enums;
using Installer.Core.Utilities;
using Logging = Installer.Core.Utilities.Logging;
using Installer.Utilities.CommandLineArgsParser;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Automation;

namespace Installer.Utilities.SpecialModeSelector.Modes
{
    /// <summary>
    /// The class drives the installer's own windows in a fixed order. A failed step ends the run:
    /// ExecuteModeAsync then returns ERROR and does not click Finish.
    /// </summary>
    [SuppressMessage("Maintainability", "CA1502:Avoid excessive complexity", Justification = "<Pending>")]
    public class PassiveMode : IMode, IDisposable
    {
        #region Consts

        /// <summary>
        /// These must equal the AutomationId values of the installer's controls, because every
        /// lookup matches on AutomationIdProperty.
        /// </summary>
        private const string StartBtnId = "btnStart";
        private const string StartOverBtnId = "btnStartOver";
        private const string UninstallBtnId = "btnUninstall";
        private const string FinishBtnId = "btnFinish";
        private const string RebootBtnId = "btnReboot";

        #endregion Consts

        #region Static fields

        /// <summary>
        /// This source is static, so all instances share it. ExecuteModeAsync cancels and disposes
        /// it in its finally, so the waits that use Ct support one run of the sequence per process.
        /// </summary>
        private static readonly CancellationTokenSource TokenSource = new CancellationTokenSource();

        private static readonly CancellationToken Ct = TokenSource.Token;

        #endregion Static fields

        /// <summary>
        /// When the parsed switches are null, this is false and the mode does not run.
        /// </summary>
        public bool MustBeExecuted => SingletonBase<ArgsParserUtility>.Instance.ParsedSwitches?.PassiveMode ?? false;
        public bool NeedsUI => true;
        public bool AfterExecutionNeedsClosing => false;
        public string LogOnStartMessage => "Passive mode has been started.";
        public string LogOnSuccessMessage => "Passive mode has been successfuly completed.";
        public string LogOnFailureMessage => "Passive mode failed.";
        /// <summary>
        /// The setter throws on false. Steps assigned through it therefore jump straight to the
        /// catch in ExecuteModeAsync, and no later step runs.
        /// </summary>
        private bool LastOperationResult
        {
            get => _lastOperationResult;
            set
            {
                _lastOperationResult = value;
                if (!_lastOperationResult)
                {
                    throw new InvalidOperationException();
                }
            }
        }

        /// <summary>
        /// Every element search is scoped to this window. HookUpToWindow replaces it when the flow
        /// moves from the Start window to the main window.
        /// </summary>
        private AutomationElement _installerAutomationElement;

        private bool _disposedValue;
        private bool _lastOperationResult;

        public async Task<WinExitCodes> ExecuteModeAsync()
        {
            // Each step blocks on Thread.Sleep polling, so it runs through Task.Run. Steps wrapped
            // in LastOperationResult abort the sequence on false. The operation start and
            // completion steps report failure only through the exit code.
            try
            {
                // Hook up to Start window
                await Task.Run(() => HookUpToWindow(Constants.StartWindowAutomationId)).ConfigureAwait(false);

                // Click start button
                await Task.Run(() => LastOperationResult = BeginInstallation()).ConfigureAwait(false);

                // Hook up to MainWindow window
                await Task.Run(() => HookUpToWindow(Constants.MainWindowAutomationId)).ConfigureAwait(false);

                // Accept terms and conditions
                await Task.Run(() => LastOperationResult = AcceptTermsAndConditions()).ConfigureAwait(false);

                // Wait for driver preparation
                await Task.Run(() => LastOperationResult = WaitForDriversPreparation()).ConfigureAwait(false);

                // Start operation after preparaing drivers
                await StartOperationDependedOnInstallationTypeAsync().ConfigureAwait(false);

                // Wait for finish operation
                bool operationStatus = await Task.Run(WaitForOperationCompletion).ConfigureAwait(false);

                // Exit code gathering
                WinExitCodes summaryExitCode = await GetSummaryExitCodeAsync(operationStatus).ConfigureAwait(false);

                // Close installer
                if (summaryExitCode != WinExitCodes.ERROR)
                {
                    // On an internal error the installer stays open. Finish is clicked only after
                    // a successful or reboot-required result.
                    await Task.Run(CloseInstaller).ConfigureAwait(false);
                }

                return summaryExitCode;
            }
            catch (Exception e)
            {
                // Any failure lands here, including the throw from the LastOperationResult setter,
                // and the run reports ERROR.
                Logging.Logger.Exception(e, "Something went wrong while executing PassvieMode. Check previous messages.");
            }
            finally
            {
                // Cancel any pending waits first
                TokenSource?.Cancel();
                // Then we can call dispose
                TokenSource?.Dispose();
            }

            return WinExitCodes.ERROR;
        }

        #region Dispose pattern implementation

        /// <summary>
        /// TokenSource is static, so disposing any instance disposes the source used by every
        /// instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                // Free any other managed objects here.
                if (disposing)
                {
                    TokenSource.Dispose();
                }

                _disposedValue = true;
            }
        }

        #endregion Dispose pattern implementation

        #region Main static "waiting" methods (used for waiting generelly cross-solution)

        /// <summary>
        /// Waits while retry method function result equals null
        /// </summary>
        /// <typeparam name="T">Generic method parameter</typeparam>
        /// <param name="checkMethod"><see cref="Func{TResult}"/> method which will be invoked each period of time till condition is met.</param>
        /// <param name="token"><see cref="CancellationToken"/> which stops current execution flow</param>
        /// <param name="timeout">Timeout for retry. Default is <see cref="Constants.DefaultWhileTimeoutInMs"/></param>
        /// <param name="interval">Interval between retries. Default is <see cref="Constants.DefaultWhileIntervalInMs"/></param>
        /// <param name="ignoreException">If set to true, will ignore exception during <see cref="retryMethod"/> invoke. Default is false.</param>
        /// <returns>True when waiting succeded (no timeout or cancellation). False otherwise</returns>
        private static bool WhileNull<T>(Func<T> checkMethod,
                                        CancellationToken token,
                                        TimeSpan? timeout = null,
                                        TimeSpan? interval = null,
                                        bool ignoreException = false) => While(checkMethod,
                                                                       (r) => Equals(r, default(T)),
                                                                       token,
                                                                       timeout,
                                                                       interval,
                                                                       ignoreException);

        /// <summary>
        /// Waits while retry method function result does NOT equal null
        /// </summary>
        /// <typeparam name="T">Generic method parameter</typeparam>
        /// <param name="checkMethod"><see cref="Func{TResult}"/> method which will be invoked each period of time till condition is met.</param>
        /// <param name="token"><see cref="CancellationToken"/> which stops current execution flow</param>
        /// <param name="timeout">Timeout for retry. Default is <see cref="Constants.DefaultWhileTimeoutInMs"/></param>
        /// <param name="interval">Interval between retries. Default is <see cref="Constants.DefaultWhileIntervalInMs"/></param>
        /// <param name="ignoreException">If set to true, will ignore exception during <see cref="retryMethod"/> invoke. Default is false.</param>
        /// <returns>True when waiting succeded (no timeout or cancellation). False otherwise</returns>
        private static bool WhileNotNull<T>(Func<T> checkMethod,
                                        CancellationToken token,
                                        TimeSpan? timeout = null,
                                        TimeSpan? interval = null,
                                        bool ignoreException = false) => WhileTrue(() => !Equals(checkMethod(), default(T)),
                                                                            token,
                                                                            timeout,
                                                                            interval,
                                                                            ignoreException);

        /// <summary>
        /// Waits while retry method function result equals true
        /// </summary>
        /// <param name="checkMethod"><see cref="Func{TResult}"/> method which will be invoked each period of time till condition is met.</param>
        /// <param name="token"><see cref="CancellationToken"/> which stops current execution flow</param>
        /// <param name="timeout">Timeout for retry. Default is <see cref="Constants.DefaultWhileTimeoutInMs"/></param>
        /// <param name="interval">Interval between retries. Default is <see cref="Constants.DefaultWhileIntervalInMs"/></param>
        /// <param name="ignoreException">If set to true, will ignore exception during <see cref="retryMethod"/> invoke. Default is false.</param>
        /// <returns>True when waiting succeded (no timeout or cancellation). False otherwise</returns>
        private static bool WhileTrue(Func<bool> checkMethod,
                                    CancellationToken token,
                                    TimeSpan? timeout = null,
                                    TimeSpan? interval = null,
                                    bool ignoreException = false) => While(() => !checkMethod(),
                                                                    (r) => !r,
                                                                    token,
                                                                    timeout,
                                                                    interval,
                                                                    ignoreException);

        /// <summary>
        /// Low-level method for waiting. 
        /// </summary>
        /// <typeparam name="T">Generic method parameter</typeparam>
        /// <param name="retryMethod">Method which presumed to be invoked each period of time till condition is met. Return object is latter checked using <see cref="checkMethod"/>.</param>
        /// <param name="checkMethod">Method which constantly checks if retrying is producing exprected results.</param>
        /// <param name="token">An object to signal that execution is cancelled.</param>
        /// <param name="timeout">Timeout for retry. Default is <see cref="Constants.DefaultWhileTimeoutInMs"/></param>
        /// <param name="interval">Interval between retries. Default is <see cref="Constants.DefaultWhileIntervalInMs"/></param>
        /// <param name="ignoreException">If set to true, will ignore exception during <see cref="retryMethod"/> invoke. Default is false.</param>
        /// <returns>True when waiting succeded (no timeout or cancellation). False otherwise</returns>
        private static bool While<T>(Func<T> retryMethod,
                                        Func<T, bool> checkMethod,
                                        CancellationToken token,
                                        TimeSpan? timeout = null,
                                        TimeSpan? interval = null,
                                        bool ignoreException = false)
        {
            // The condition is checked at least once, even with a zero timeout. For example, a 10
            // s timeout with a 1 s interval gives roughly 10 to 11 checks before giving up.
            DateTime start = DateTime.UtcNow;
            timeout ??= TimeSpan.FromMilliseconds(Constants.DefaultWhileTimeoutInMs);
            interval ??= TimeSpan.FromMilliseconds(Constants.DefaultWhileIntervalInMs);
            do
            {
                try
                {
                    // retryMethod runs on each pass. checkMethod returning true means "keep
                    // waiting", so the wait succeeds on the first result for which it returns
                    // false.
                    T returnObject = retryMethod();
                    if (!checkMethod(returnObject))
                    {
                        return true;
                    }
                }

                catch (Exception)
                {
                    // With ignoreException false, the first failing lookup ends the wait. "throw;"
                    // keeps the original stack trace.
                    if (!ignoreException) // If we have value as false, we should throw current exception.
                    {
                        throw;
                    }
                    // We are ignoring exception.
                }

                // Cancellation and timeout are only noticed after this sleep, so a cancelled wait
                // can take up to one extra interval to stop.
                Thread.Sleep(interval.Value);
            } while (!IsTimeoutReached(start, timeout.Value) && !token.IsCancellationRequested);

            // When both the timeout and the cancellation apply, only the timeout is logged. Either
            // way the result is false.
            if (IsTimeoutReached(start, timeout.Value))
            {
                Logging.Logger.Error("Timeout (" + (timeout.HasValue ? timeout.GetValueOrDefault().ToString() : "NULL") + " minutes) was reached. Waiting aborted");
            }
            else if (token.IsCancellationRequested)
            {
                Logging.Logger.Message("Cancellation has been requested. Waiting aborted.");
            }

            return false;
        }

        /// <summary>
        /// Checks if given duration from start time to current time is over timeout.
        /// </summary>
        /// <returns>True if durration is longer that timeout. False otherwise</returns>
        private static bool IsTimeoutReached(DateTime startTime, TimeSpan timeout)
        {
            // A negative timeout disables expiry. The wait then ends only on success, cancellation
            // or an exception.
            if (timeout.TotalMilliseconds < 0) // infinite durration. NO timeout will ever be reached.
            {
                return false;
            }

            // The comparison is strict: elapsed time exactly equal to the timeout has not expired
            // yet. UtcNow keeps time-zone changes out of the measurement.
            return DateTime.UtcNow.Subtract(startTime) > timeout;
        }

        #endregion Main static "waiting" methods (used for waiting generelly cross-solution)

        /// <summary>
        /// The main window offers one of three buttons depending on the installation type. Three
        /// waits race, and the first task to finish decides which button is clicked.
        /// </summary>
        private async Task StartOperationDependedOnInstallationTypeAsync()
        {
            // This local source is separate from the static Ct so the losing waits can be stopped
            // without cancelling Ct, which WaitForOperationCompletion still needs.
            CancellationTokenSource cancellationSource = new CancellationTokenSource();
            CancellationToken ct = cancellationSource.Token;

            try
            {
                // Create tasks
                Task<string> startBtnWaitTask = Task.Run(() =>
                {
                    // This returns once a button with this id is found. It also returns, with the
                    // id, after a timeout, so WhenAny may pick a button that never appeared.
                    WaitUntilElementAppears(StartBtnId, ControlType.Button, ct);
                    return StartBtnId;
                });

                Task<string> startOverBtnWaitTask = Task.Run(() =>
                {
                    WaitUntilElementAppears(StartOverBtnId, ControlType.Button, ct);
                    return StartOverBtnId;
                });

                Task<string> uninstallBtnWaitTask = Task.Run(() =>
                {
                    WaitUntilElementAppears(UninstallBtnId, ControlType.Button, ct);
                    return UninstallBtnId;
                });

                // Wait for any task to complete.
                string btnId = await (await Task.WhenAny(startBtnWaitTask, startOverBtnWaitTask, uninstallBtnWaitTask).ConfigureAwait(false)).ConfigureAwait(false);

                // Cancel running tasks
                cancellationSource.Cancel();

                // Wait all to make sure that all were stopped by cancellation.
                await Task.WhenAll(startBtnWaitTask, startOverBtnWaitTask, uninstallBtnWaitTask).ConfigureAwait(false);

                // We can now click corresponding button.
                ClickButton(btnId);
            }
            catch (Exception e)
            {
                // Failures here are only logged. The sequence carries on and the outcome shows up
                // in WaitForOperationCompletion.
                Logging.Logger.Exception(e);
            }
            finally
            {
                cancellationSource.Dispose();
            }
        }

        /// <summary>
        /// Determines exit code corresponding to summary of package (based on result of last operation and presence of reboot button).
        /// </summary>
        /// <param name="operationStatus">Result of status operation</param>
        /// <returns>Returns <see cref="WinExitCodes.ERROR"/> if operation status was false. Returns <see cref="WinExitCodes.REBOOT_REQUIRED"/> if
        /// operation status is true and reboot is required (label saying reboot is required is visible). Returns <see cref="WinExitCodes.SUCCESS"/> if operation status is true and
        /// there is no need for reboot.</returns>
        private async Task<WinExitCodes> GetSummaryExitCodeAsync(bool operationStatus)
        {
            // The reboot label is checked even when the operation failed, but it only affects the
            // result on success.
            bool isRebootRequired = await Task.Run(() => IsElementVisible("tbRebootRequired", ControlType.Text)).ConfigureAwait(false);
            if (operationStatus && isRebootRequired)
            {
                return WinExitCodes.REBOOT_REQUIRED;
            }

            if (operationStatus)
            {
                return WinExitCodes.SUCCESS;
            }

            return WinExitCodes.ERROR;
        }

        /// <summary>
        /// Hooks up automation element to window with given automation id.
        /// </summary>
        private void HookUpToWindow(string windowId)
        {
            try
            {
                DateTime start = DateTime.UtcNow;
                // The field is reset first so the loop actually searches. Otherwise the previous
                // window would be kept and the new window never looked up.
                _installerAutomationElement = null;
                // Only top-level windows under the desktop root are searched, and there is a sleep
                // before each attempt, including the first.
                while (_installerAutomationElement == null && !IsTimeoutReached(start, TimeSpan.FromMilliseconds(Constants.DefaultInstallerTimeoutInMs)))
                {
                    Thread.Sleep(Constants.DefaultInstallerIntervalInMs);
                    try
                    {
                        _installerAutomationElement = AutomationElement.RootElement.FindFirst(TreeScope.Children, new PropertyCondition(AutomationElement.AutomationIdProperty, windowId));
                    }
                    catch (ElementNotAvailableException)
                    {
                        // Ignores exception till installer app is not available yet.
                    }
                }

                if (_installerAutomationElement == null)
                {
                    // Reached when the window did not appear within DefaultInstallerTimeoutInMs.
                    throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Constants.Error_NoAutomationElementLocated, windowId));
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Exception(e);
                // The exit code passed here marks the run as an internal error. Any exception
                // other than ElementNotAvailableException during the search also ends up here.
                AppShutdownManager.CloseApp(true, WinExitCodes.ERROR);
            }
        }

        /// <summary>
        /// Closes installer by clicking finish button
        /// </summary>
        private bool CloseInstaller()
        {
            try
            {
                // Default value is NONE and we cannot wait forever.
                CancellationToken none = CancellationToken.None;

                // This returns true once the Finish button is found. The click is attempted even
                // if the wait gave up, and ClickButton then reports false.
                if (!WaitUntilElementAppears(FinishBtnId, ControlType.Button, none))
                {
                    Logging.Logger.Message("Waiting for finish button has been aborted.");
                }

                return ClickButton(FinishBtnId);
            }
            catch (Exception e)
            {
                Logging.Logger.Exception(e, "Something went wrong while trying to close installer in passive mode.");
            }

            return false;
        }

        /// <summary>
        /// Waits for <see cref="ControlType.Text"/> element with "tbOperationCompleteHeader" automation id to become visible.
        /// </summary>
        private bool WaitForOperationCompletion()
        {
            try
            {
                // This returns true once the completion header is found in the window.
                bool result = WaitUntilElementAppears("tbOperationCompleteHeader", ControlType.Text, Ct);

                if (!result)
                {
                    Logging.Logger.Message("Waiting for operation completion has been aborted.");
                }

                return result;
            }
            catch (Exception e)
            {
                Logging.Logger.Exception(e, "Something went wrong while waiting for operation completion.");
            }

            return false;
        }

        /// <summary>
        /// Waits for the <see cref="ControlType.Text"/> element with "tbPreparingDrivers" automation id to disappear.
        /// </summary>
        private bool WaitForDriversPreparation()
        {
            try
            {
                // This returns true once the preparation text is no longer found.
                bool result = WaitUntilElementDisappears("tbPreparingDrivers", ControlType.Text, Ct);

                if (!result)
                {
                    Logging.Logger.Message("Waiting for drivers preparation has been aborted.");
                }

                return result;
            }
            catch (Exception e)
            {
                Logging.Logger.Exception(e, "Something went wrong while waiting for drivers preparation.");
            }

            return false;
        }

        /// <summary>
        /// Clicks <see cref="ControlType.Button"/> element with "btnBeginInstallation" automation id to begin installation.
        /// </summary>
        private bool BeginInstallation()
        {
            try
            {
                // This waits for the button to appear. The click is still attempted after a
                // timeout, so the failure surfaces as ClickButton returning false.
                if (!WaitUntilElementAppears("btnBeginInstallation", ControlType.Button, Ct))
                {
                    Logging.Logger.Message("Waiting for beginning installation has been aborted.");
                }

                return ClickButton("btnBeginInstallation");
            }
            catch (Exception e)
            {
                Logging.Logger.Exception(e, "Something went wrong while beginning installation.");
            }

            return false;
        }

        /// <summary>
        /// Clicks <see cref="ControlType.Button"/> element with "btnNext" automation id to accept terms and conditions.
        /// </summary>
        private bool AcceptTermsAndConditions()
        {
            try
            {
                // Unlike BeginInstallation, a failed wait returns false here without attempting
                // the click.
                if (!WaitUntilElementAppears("btnNext", ControlType.Button, Ct))
                {
                    Logging.Logger.Message("Waiting for accepting terms and conditions has been aborted.");
                    return false;
                }

                return ClickButton("btnNext");
            }
            catch (Exception e)
            {
                Logging.Logger.Exception(e, "Something went wrong while accepting terms and conditions.");
            }

            return false;
        }

        #region Base managing automation elements methods (used for pretty-much all UI managment excluding special methods above)

        /// <summary>
        /// Executes <see cref="Installer"/> element search until the element is no longer found. <see cref="Installer"/> element must not be null.
        /// <para><b><see cref="Ct"/> token must be provided if no timeout is defined. Otherwise it can be <see cref="CancellationToken.None"/>.</b></para>
        /// </summary>
        /// <param name="automationId">Automation id</param>
        /// <param name="elementType">Control type</param>
        /// <param name="token">An object to signal that execution is cancelled.</param>
        /// <param name="timeout"><see cref="TimeSpan"/> used  to stop waiting if condition is not met in specified time. Default value is <see cref="Constants.DefaultWaitUntilTimeoutInMin"/></param>
        /// <exception cref="InvalidOperationException"/>
        /// <exception cref="ArgumentException"/>
        private bool WaitUntilElementDisappears(string automationId, ControlType elementType, CancellationToken token, TimeSpan? timeout = null)
        {
            // This succeeds when the element is absent. If it is already absent on the first
            // lookup, it returns true at once.
            timeout ??= TimeSpan.FromMinutes(Constants.DefaultWaitUntilTimeoutInMin);
            if (string.IsNullOrEmpty(automationId) || elementType == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Constants.Error_EitherElementCannotBeEmptyOrNull, nameof(automationId), nameof(elementType)));
            }

            if (_installerAutomationElement != null)
            {
                // Create search condition
                var condition = new AndCondition(new PropertyCondition(AutomationElement.AutomationIdProperty, automationId), // Filter element using Automation Id
                                                new PropertyCondition(AutomationElement.ControlTypeProperty, elementType)); // Filter element using Control Type

                // Wait until object is gone
                bool result = WhileNotNull(() => _installerAutomationElement.FindFirst(TreeScope.Descendants, condition), token, timeout.Value);

                if (!result)
                {
                    Logging.Logger.Message("Waiting until automation element \"" + (automationId ?? "NULL") + "\" is visible has been aborted. Reason: Look previous message.");
                }

                return result;
            }

            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Constants.Error_NoAutomationElementLocated, automationId));
        }

        /// <summary>
        /// Executes <see cref="Installer"/> element search until the element is found. <see cref="Installer"/> element must not be null!
        /// <para><b><see cref="Ct"/> token must be provided if no timeout is defined. Otherwise it can be <see cref="CancellationToken.None"/>.</b></para>
        /// </summary>
        /// <param name="automationId">Automation id</param>
        /// <param name="elementType">Control type</param>
        /// <param name="token">An object to signal that execution is cancelled.</param>
        /// <param name="timeout"><see cref="TimeSpan"/> used  to stop waiting if condition is not met in specified time. Default value is <see cref="Constants.DefaultWaitUntilTimeoutInMin"/></param>
        /// <exception cref="InvalidOperationException"/>
        /// <exception cref="ArgumentException"/>
        private bool WaitUntilElementAppears(string automationId, ControlType elementType, CancellationToken token, TimeSpan? timeout = null)
        {
            // This succeeds on the first lookup that finds the element. Callers use it to wait for
            // a control to appear.
            timeout ??= TimeSpan.FromMinutes(Constants.DefaultWaitUntilTimeoutInMin);
            if (string.IsNullOrEmpty(automationId) || elementType == null)
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Constants.Error_EitherElementCannotBeEmptyOrNull, nameof(automationId), nameof(elementType)));
            }

            if (_installerAutomationElement != null)
            {
                // Create search condition
                var condition = new AndCondition(new PropertyCondition(AutomationElement.AutomationIdProperty, automationId), // Filter element using Automation Id
                            new PropertyCondition(AutomationElement.ControlTypeProperty, elementType)); // Filter element using Control Type

                // Wait until object is visible
                bool result = WhileNull(() => _installerAutomationElement.FindFirst(TreeScope.Descendants, condition),
                                        token,
                                        timeout.Value,
                                        interval: null,
                                        ignoreException: false);

                if (!result)
                {
                    Logging.Logger.Message("Waiting until automation element \"" + (automationId ?? "NULL") + "\" is not visible has been aborted. Reason: Look previous message.");
                }

                return result;
            }

            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Constants.Error_NoAutomationElementLocated, automationId));
        }

        /// <summary>
        /// Tries to find the button with <see cref="btnAutomationId"/> id and invokes it.
        /// <para><b>It is button and it has invoke function. Do not use other types of element.</b></para>
        /// </summary>
        /// <param name="btnAutomationId">Button automation id</param>
        private bool ClickButton(string btnAutomationId)
        {
            try
            {
                // Validation failures are thrown and caught below, so callers only ever see false.
                if (string.IsNullOrEmpty(btnAutomationId))
                {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Constants.Error_ElementCannotBeEmptyOrNull, nameof(btnAutomationId)));
                }

                if (_installerAutomationElement != null)
                {
                    // The match is on id alone, and the control type is verified afterwards. An id
                    // used by a non-button element is rejected, not skipped.
                    AutomationElement btnAutomationElement = _installerAutomationElement.FindFirst(TreeScope.Descendants, new PropertyCondition(AutomationElement.AutomationIdProperty, btnAutomationId));
                    if (btnAutomationElement == null || !btnAutomationElement.Current.ControlType.Equals(ControlType.Button))
                        throw new InvalidOperationException("No such button element found: " + btnAutomationId);

                    ((InvokePattern)btnAutomationElement.GetCurrentPattern(InvokePattern.Pattern)).Invoke();

                    // True means Invoke was called, not that the installer has finished reacting
                    // to the click.
                    return true;
                }
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Constants.Error_NoAutomationElementLocated, btnAutomationId));
            }
            catch (Exception e)
            {
                Logging.Logger.Exception(e);
            }
            return false;
        }

        /// <summary>
        /// Tries to find element with <see cref="automationId"/> id in provided element. This function does not provide any info about element's
        /// visibility! That means that is always returns true if element with such id will be found.
        /// </summary>
        /// <param name="automationId">Element's automation id</param>
        /// <param name="elementType">Element's type</param>
        /// <exception cref="ArgumentException"/>
        private bool ElementExists(string automationId, ControlType elementType)
        {
            try
            {
                if (string.IsNullOrEmpty(automationId) || elementType == null)
                {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Constants.Error_EitherElementCannotBeEmptyOrNull, nameof(automationId), nameof(elementType)));
                }

                if (_installerAutomationElement != null)
                {
                    // Create search condition
                    var condition = new AndCondition(new PropertyCondition(AutomationElement.AutomationIdProperty, automationId), // Filter element using Automation Id
                                            new PropertyCondition(AutomationElement.ControlTypeProperty, elementType)); // Filter element using Control Type

                    // Check if element is not null.
                    return WhileNull(() => _installerAutomationElement.FindFirst(TreeScope.Descendants, condition), Ct, TimeSpan.FromSeconds(Constants.DefaultIsElementExistsTimeoutInSec), ignoreException: true);
                }
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, Constants.Error_NoAutomationElementLocated, automationId));
            }
            catch (Exception e)
            {
                Logging.Logger.Exception(e);
            }

            return false;
        }

        /// <summary>
        /// Determines if element with <see cref="automationId"/> id is visible
        /// </summary>
        /// <param name="automationId">Element's automation id</param>
        /// <param name="elementType">Element's type</param>
        /// <exception cref="ArgumentException"/>
        private bool IsElementVisible(string automationId, ControlType elementType)
        {
            try
            {
                if (string.IsNullOrEmpty(automationId) || elementType == null)
                {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, Constants.Error_EitherElementCannotBeEmptyOrNull, nameof(automationId), nameof(elementType)));
                }

                // Existence alone is not enough: a present element may be off screen, so
                // IsOffscreen decides.
                if (_installerAutomationElement != null && ElementExists(automationId, elementType))
                {
                    // Create search condition
                    var condition = new AndCondition(new PropertyCondition(AutomationElement.AutomationIdProperty, automationId), // Filter element using Automation Id
                                                    new PropertyCondition(AutomationElement.ControlTypeProperty, elementType)); // Filter element using Control Type

                    // Get information about object
                    AutomationElement.AutomationElementInformation info = _installerAutomationElement.FindFirst(TreeScope.Descendants, condition).Current;

                    // Return visibility info
                    return !info.IsOffscreen;
                }
            }
            catch (Exception e)
            {
                Logging.Logger.Exception(e);
            }

            return false;
        }

        #endregion Base set methods
    }
}

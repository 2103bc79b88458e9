/*
 * Drives a multi-page setup wizard that configures this server for a farm. It builds the wizard
 * pages, holds the user's choices as bindable properties and writes most of them into a
 * MainDataModel resolved from the Unity container. The chosen execution mode decides which pages
 * are selectable. Every property change here, in the data model or in the current connection
 * provider calls UpdateWizard so the wizard refreshes; the UpdateAction delegates below hold each
 * page's rules for selectability and the Next button. One connection provider is current at a
 * time, and its type selects the credential prompt text, summary settings and commit setup. The
 * Commit page starts DataModel.BeginCommit, and the EndCommit callback records the outcome that
 * decides whether Finish or Back appears.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using Obrotro.Windows.Input;
using Obrotro.GarbeVio.Tools.PresentationModel;
using Obrotro.GarbeVio.Tools.PresentationModel.ViewModel;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Database;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Exceptions;
using Obrotro.GarbeVio.Tools.ServerConfiguration.Logging;

using Unity;
using System.Windows.Input;

namespace Obrotro.GarbeVio.Tools.ServerConfiguration
{
    /// <summary>
    /// Implements IRequestResources so the view can supply DataTemplates by key through the
    /// RequestResource event; page content built while nothing handles that event gets no template.
    /// </summary>
    public sealed class MainViewModel : ViewModelBase, IRequestResources
    {
        /// <summary>
        /// Passed as the class name to every LogFunction call, and also as the function name when
        /// logging the constructor.
        /// </summary>
        private const string ClassName = "MainViewModel";

        /// <summary>
        /// Both icons are converted from the system icon handles once per type and shared by all
        /// instances through ErrorIcon and InfoIcon.
        /// </summary>
        private static readonly ImageSource s_errorIcon = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Error.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        private static readonly ImageSource s_infoIcon = Imaging.CreateBitmapSourceFromHIcon(System.Drawing.SystemIcons.Information.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());

        /// <summary>
        /// The provider whose settings drive the connection pages, the credentials prompt, the
        /// summary and the commit. It changes only in SetCurrentConnectionProvider, which keeps its
        /// PropertyChanged subscription paired with the field.
        /// </summary>
        private ConnectionProviderViewModel _currentConnectionProvider;
        /// <summary>
        /// True from OnCommit until EndCommit runs; Cancel reads it to decide between requesting a
        /// stop and closing the application.
        /// </summary>
        private bool _isCommitting;
        private readonly IUnityContainer _container;
        private readonly ILogger _logger;

        /// <summary>
        /// Order matters here. DataModel must exist before InitializeConnectionProviders, which
        /// reads its drivers, and before the providers are selected, which writes
        /// DataModel.DatabaseContext. The Wizard is created last, so property changes raised
        /// earlier reach UpdateWizard while Wizard is still null and do nothing.
        /// </summary>
        public MainViewModel(IUnityContainer container)
        {
            _container = container;

            _logger = _container.Resolve<ILogger>();
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, ClassName))
            {
                DataModel = _container.Resolve<MainDataModel>();
                // Any change in the data model re-evaluates the wizard pages.
                DataModel.PropertyChanged += (sender, args) => UpdateWizard();

                NewFarmConnectionProviders = new System.Collections.ObjectModel.ObservableCollection<ConnectionProviderViewModel>();
                ExistingFarmConnectionProviders = new System.Collections.ObjectModel.ObservableCollection<ConnectionProviderViewModel>();
                InitializeConnectionProviders();

                // The existing-farm selection is made first and the new-farm one second, so when
                // both lists have items the new-farm provider ends up current.
                if (ExistingFarmConnectionProviders.Count > 0)
                {
                    ExistingFarmConnectionSelectedItem = ExistingFarmConnectionProviders[0];
                }

                if (NewFarmConnectionProviders.Count > 0)
                {
                    NewFarmConnectionSelectedItem = NewFarmConnectionProviders[0];
                }

                IsCancelAllowed = true;
                // Setting UseDefaultPort first writes MainDataModel.DefaultPortNumber into
                // DataModel.LicenseServerPort, so the text assigned next shows that default
                // number, and the text setter parses it back to the same value.
                UseDefaultPort = true;
                LicenseServerPort = DataModel.LicenseServerPort.ToString();
                EdgeSightServerPort = DataModel.EdgeSightServerPort.ToString();

                // ExecutionModeCommand receives the mode name as a string, and
                // TestConnectionCommand can execute only while HasCredentials is true.
                ExecutionModeCommand = new RelayCommand(ExecutionModeChanged);
                EnterCredentialsCommand = new RelayCommand(o => ShowCredentialUIPrompt());
                TestConnectionCommand = new RelayCommand(OnTestConnection, o => HasCredentials);

                // The wizard-level Finish button stays hidden because the Commit page shows its
                // own Finish button once the commit ends.
                Wizard = new Wizard { IsOrientationPaneVisible = false, FinishButton = { IsVisible = false } };
                foreach (WizardPage page in CreateWizardPages())
                {
                    Wizard.Pages.Add(page);
                }
                // Routes the wizard's cancel to Cancel, which either requests a stop of a running
                // commit or closes the application; the func returns true in both cases.
                Wizard.CancelFunc += wizard => { Cancel(); return true; };
                Wizard.Start();
            }
        }

        public IList<ConnectionProviderViewModel> NewFarmConnectionProviders
        {
            get;
            private set;
        }
        public IList<ConnectionProviderViewModel> ExistingFarmConnectionProviders
        {
            get;
            private set;
        }
        public MainDataModel DataModel
        {
            get;
            private set;
        }
        public Wizard Wizard
        {
            get;
            private set;
        }
        public ICommand ExecutionModeCommand
        {
            get;
            private set;
        }
        public ICommand EnterCredentialsCommand
        {
            get;
            private set;
        }
        public ICommand TestConnectionCommand
        {
            get;
            private set;
        }
        public bool IsCancelAllowed
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }
        public bool IsFinished
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }
        public bool IsFinishedWithErrors
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }
        /// <summary>
        /// Every assignment also sets SelectedAdvancedIndex: 0 when joining and 1 otherwise, so the
        /// advanced settings selection in the view follows the mode.
        /// </summary>
        public bool IsJoinFarm
        {
            get { return Get<bool>(); }
            set
            {
                Set(value);
                SelectedAdvancedIndex = value ? 0 : 1;
            }
        }
        public int SelectedAdvancedIndex
        {
            get { return Get<int>(); }
            set { Set(value); }
        }
        /// <summary>
        /// Has no backing value of its own. It reads and writes DataModel.LicenseServerType and
        /// raises a notification only when the type changes.
        /// </summary>
        public bool UseExistingLicenseServer
        {
            get { return DataModel.LicenseServerType == LicenseServerType.UseExistingLicenseServer; }
            set
            {
                var type = value ? LicenseServerType.UseExistingLicenseServer : LicenseServerType.InstallNewLicenseServer;
                if (DataModel.LicenseServerType != type)
                {
                    DataModel.LicenseServerType = type;
                    OnPropertyChanged("UseExistingLicenseServer");
                }
            }
        }
        /// <summary>
        /// Switching this on resets the data model's port to MainDataModel.DefaultPortNumber.
        /// Switching it off keeps whatever port was last stored. Nothing happens when Set returns
        /// false.
        /// </summary>
        public bool UseDefaultPort
        {
            get { return Get<bool>(); }
            set
            {
                if (Set(value))
                {
                    if (value)
                    {
                        DataModel.LicenseServerPort = MainDataModel.DefaultPortNumber;
                    }
                    OnPropertyChanged("UseDefaultPort");
                }
            }
        }
        /// <summary>
        /// Both selection properties feed the single current provider, so whichever one receives a
        /// new value last becomes current.
        /// </summary>
        public ConnectionProviderViewModel NewFarmConnectionSelectedItem
        {
            get { return Get<ConnectionProviderViewModel>(); }
            set
            {
                if (Set(value))
                {
                    SetCurrentConnectionProvider(value);
                }
            }
        }
        public ConnectionProviderViewModel ExistingFarmConnectionSelectedItem
        {
            get { return Get<ConnectionProviderViewModel>(); }
            set
            {
                if (Set(value))
                {
                    SetCurrentConnectionProvider(value);
                }
            }
        }
        /// <summary>
        /// HasCredentials and ShowTestConnection both recompute ShowTestConnectionResults, so the
        /// results area shows only while both are true.
        /// </summary>
        public bool HasCredentials
        {
            get { return Get<bool>(); }
            set
            {
                if (Set(value))
                {
                    UpdateShowTestConnectionResults();
                }
            }
        }
        public bool HasDomain
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }
        public string UserName
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        /// <summary>
        /// HasDomain follows DomainName: null or empty gives false, and any other text gives true.
        /// </summary>
        public string DomainName
        {
            get { return Get<string>(); }
            set
            {
                if (Set(value))
                {
                    HasDomain = !String.IsNullOrEmpty(value);
                }
            }
        }
        public bool ShowTestConnection
        {
            get { return Get<bool>(); }
            set
            {
                if (Set(value))
                {
                    UpdateShowTestConnectionResults();
                }
            }
        }
        private void UpdateShowTestConnectionResults()
        {
            ShowTestConnectionResults = ShowTestConnection && HasCredentials;
        }
        public bool ShowTestConnectionResults
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }
        public string TestConnectionResultHeader
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        public string TestConnectionResultMessage
        {
            get { return Get<string>(); }
            set { Set(value); }
        }
        /// <summary>
        /// The text is kept exactly as typed, while DataModel.LicenseServerPort gets the parsed
        /// number. Text that does not parse as an integer under the current culture, for example
        /// "abc" or an empty string, stores 80. The range check to 1..65535 happens in the page
        /// Next rules, not here.
        /// </summary>
        public string LicenseServerPort
        {
            get { return Get<string>(); }
            set
            {
                if (Set(value))
                {
                    int portNumber;
                    DataModel.LicenseServerPort = Int32.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.CurrentInfo, out portNumber) ? portNumber : 80;
                }
            }
        }
        /// <summary>
        /// Parses the same way as LicenseServerPort and feeds DataModel.EdgeSightServerPort, also
        /// with 80 as the fallback for text that does not parse.
        /// </summary>
        public string EdgeSightServerPort
        {
            get { return Get<string>(); }
            set
            {
                if (Set(value))
                {
                    int portNumber;
                    DataModel.EdgeSightServerPort = Int32.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.NumberFormatInfo.CurrentInfo, out portNumber) ? portNumber : 80;
                }
            }
        }
        public bool ShowAdvancedProvisioningSettings
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }
        public bool IsCreateFarm
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }
        public bool IsProvisionFarm
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }
        public bool IsLeaveFarm
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }
        public bool ShowSqlExpressServerSettings
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }
        public SqlExpressConnectionProviderViewModel SqlExpressConnectionProviderViewModel
        {
            get { return Get<SqlExpressConnectionProviderViewModel>(); }
            set { Set(value); }
        }
        public bool ShowSqlServerSettings
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }
        public SqlConnectionProviderViewModel SqlConnectionProviderViewModel
        {
            get { return Get<SqlConnectionProviderViewModel>(); }
            set { Set(value); }
        }
        public bool ShowOracleSettings
        {
            get { return Get<bool>(); }
            set { Set(value); }
        }
        public OracleConnectionProviderViewModel OracleConnectionProviderViewModel
        {
            get { return Get<OracleConnectionProviderViewModel>(); }
            set { Set(value); }
        }
        /// <summary>
        /// Runs when the Summary page is entered. It clears all three Show flags, then sets the one
        /// that matches the current provider's type and exposes that provider through its typed
        /// property for the summary template. A connection type outside the three cases leaves all
        /// flags false.
        /// </summary>
        private void UpdateSummaryPageInfo()
        {
            ShowSqlExpressServerSettings = false;
            ShowSqlServerSettings = false;
            ShowOracleSettings = false;

            switch (_currentConnectionProvider.ConnectionType)
            {
                case ConnectionType.SqlExpress:
                    ShowSqlExpressServerSettings = true;
                    SqlExpressConnectionProviderViewModel = (SqlExpressConnectionProviderViewModel)_currentConnectionProvider;
                    break;

                case ConnectionType.SqlServer:
                    ShowSqlServerSettings = true;
                    SqlConnectionProviderViewModel = (SqlConnectionProviderViewModel)_currentConnectionProvider;
                    break;

                case ConnectionType.Oracle:
                    ShowOracleSettings = true;
                    OracleConnectionProviderViewModel = (OracleConnectionProviderViewModel)_currentConnectionProvider;
                    break;
            }
        }
        public ImageSource InfoIcon
        {
            get { return s_infoIcon; }
        }
        public ImageSource ErrorIcon
        {
            get { return s_errorIcon; }
        }
        /// <summary>
        /// Holds the commit failure text shown on the Commit page. OnCommit clears it and EndCommit
        /// fills it when DataModel.EndCommit throws.
        /// </summary>
        public string OperationException
        {
            get { return Get<string>(); }
            set { Set(value); }
        }

        #region IRequestResources

        /// <summary>
        /// Raised by GetResource to ask the view for a resource by key; the handler returns the
        /// resource by filling args.Resource.
        /// </summary>
        public event EventHandler<ResourceRequestEventArgs> RequestResource;

        #endregion // IRequestResources

        /// <summary>
        /// Delegates to DataModel.ExecutionMode, so the page rules, the credential prompt and the
        /// commit all read one shared value.
        /// </summary>
        private ExecutionMode ExecutionMode
        {
            get { return DataModel.ExecutionMode; }
            set { DataModel.ExecutionMode = value; }
        }
        /// <summary>
        /// Moves the PropertyChanged subscription from the old provider to the new one, so only
        /// edits to the current provider refresh the wizard. It also points
        /// DataModel.DatabaseContext at the new provider's context. Called from both selection
        /// setters and from the connection provider pages' SelectedAction, which re-applies the
        /// list's selection whenever that page is entered.
        /// </summary>
        private void SetCurrentConnectionProvider(ConnectionProviderViewModel viewModel)
        {
            if (null != _currentConnectionProvider)
            {
                _currentConnectionProvider.PropertyChanged -= CurrentConnectionProviderOnPropertyChanged;
            }
            _currentConnectionProvider = viewModel;
            if (null != viewModel)
            {
                viewModel.PropertyChanged += CurrentConnectionProviderOnPropertyChanged;
                DataModel.DatabaseContext = _currentConnectionProvider.Context;
            }

            UpdateTestConnectionStatus();
        }
        private void CurrentConnectionProviderOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            UpdateWizard();
        }
        /// <summary>
        /// Copies the current provider's stored test header and message into this view model, so
        /// switching providers shows that provider's last test result rather than the previous
        /// one's.
        /// </summary>
        private void UpdateTestConnectionStatus()
        {
            TestConnectionResultHeader = _currentConnectionProvider.TestConnectionHeader;
            TestConnectionResultMessage = _currentConnectionProvider.TestConnectionMessage;

            UpdateWizard();
        }

        #region Wizard

        /// <summary>
        /// Pages are yielded in wizard order. Each UpdateAction sets IsSelectable from the
        /// execution mode, and for some pages from a data model flag, which together decide the
        /// path through the wizard. Example: in CreateFarm mode with a SqlExpress provider, the New
        /// Farm connection basic info page is not selectable and every Existing Farm page is
        /// skipped.
        /// </summary>
        private IEnumerable<WizardPage> CreateWizardPages()
        {
            // The first page hides Back, Next and Finish; choosing a mode runs
            // ExecutionModeChanged, which advances by executing the wizard's Next button.
            yield return new WizardPage
            {
                Name = "Execution Mode",
                InstructionText = UiStrings.PageContent_ExecutionMode,
                ContentFunc = page => CreatePageContent("ExecutionModePage"),
                BackButton = { IsVisible = false },
                NextButton = { IsVisible = false },
                FinishButton = { IsVisible = false },
            };
            // Next needs both a farm name and an administrator account.
            yield return new WizardPage
            {
                Name = "New Farm - Basic Info",
                InstructionText = UiStrings.PageContent_NewFarmBasicInfo,
                ContentFunc = page => CreatePageContent("NewFarmBasicInfoPage"),
                UpdateAction = page => { page.IsSelectable = ExecutionMode == ExecutionMode.CreateFarm; page.NextButton.IsEnabled = !String.IsNullOrEmpty(DataModel.FarmName) && !String.IsNullOrEmpty(DataModel.ObrotroAdministratorAccount); }
            };
            // The Next rule reads as !existing || (name set && (default port || (port text set &&
            // port in 1..65535))), because && binds tighter than ||. Example: with an existing
            // server named "lic", the default port switched off and text "70000", the parsed port
            // exceeds 65535 and Next is disabled. When a new license server is installed, Next is
            // enabled regardless of the other fields.
            yield return new WizardPage
            {
                Name = "New Farm - Obrotro License Server",
                InstructionText = UiStrings.PageContent_NewFarmLicenseServer,
                ContentFunc = page => CreatePageContent("NewFarmObrotroLicenseServerPage"),
                UpdateAction = page => { page.IsSelectable = ExecutionMode == ExecutionMode.CreateFarm; page.NextButton.IsEnabled = !UseExistingLicenseServer || !String.IsNullOrEmpty(DataModel.LicenseServerName) && (UseDefaultPort || (!String.IsNullOrEmpty(LicenseServerPort) && DataModel.LicenseServerPort > 0 && DataModel.LicenseServerPort <= UInt16.MaxValue)); }
            };
            // SelectedAction re-applies the new-farm selection on entry, so coming back from the
            // Existing Farm path makes the new-farm provider current again.
            yield return new WizardPage
            {
                Name = "New Farm - Connection Provider",
                InstructionText = UiStrings.PageContent_NewFarmConnectionProvider,
                ContentFunc = page => CreatePageContent("NewFarmConnectionProviderPage"),
                UpdateAction = page => { page.IsSelectable = ExecutionMode == ExecutionMode.CreateFarm; page.NextButton.IsEnabled = null != NewFarmConnectionSelectedItem; },
                SelectedAction = page => SetCurrentConnectionProvider(NewFarmConnectionSelectedItem)
            };
            // Skipped for a new-farm SqlExpress provider; for the other types, Next follows
            // IsNextButtonEnabledForConnectionBasicInfo.
            yield return new WizardPage
            {
                Name = "New Farm - Connection Basic Info",
                InstructionText = UiStrings.PageContent_NewFarmConnectionBasicInfo,
                ContentFunc = page => CreatePageContent("NewFarmConnectionBasicInfoPage"),
                UpdateAction = page => { page.IsSelectable = ExecutionMode == ExecutionMode.CreateFarm && _currentConnectionProvider.ConnectionType != ConnectionType.SqlExpress; page.NextButton.IsEnabled = IsNextButtonEnabledForConnectionBasicInfo(); }
            };
            // SelectedAction makes the existing-farm selection current on entry. This page's
            // UpdateAction sets only selectability.
            yield return new WizardPage
            {
                Name = "Existing Farm - Connection Provider",
                InstructionText = UiStrings.PageContent_ExistingFarmConnectionProvider,
                ContentFunc = page => CreatePageContent("ExistingFarmConnectionProviderPage"),
                UpdateAction = page => { page.IsSelectable = ExecutionMode == ExecutionMode.JoinFarm; },
                SelectedAction = page => SetCurrentConnectionProvider(ExistingFarmConnectionSelectedItem)
            };
            yield return new WizardPage
            {
                Name = "Existing Farm - Connection Basic Info",
                InstructionText = UiStrings.PageContent_ExistingFarmConnectionBasicInfo,
                ContentFunc = page => CreatePageContent("ExistingFarmConnectionBasicInfoPage"),
                UpdateAction = page => { page.IsSelectable = ExecutionMode == ExecutionMode.JoinFarm; page.NextButton.IsEnabled = IsNextButtonEnabledForConnectionBasicInfo(); }
            };
            // Test connection is hidden only for a new farm using SqlExpress. When no credentials
            // exist yet, the prompt is queued on the current dispatcher at Background priority, so
            // it runs after higher-priority work such as rendering the page instead of opening
            // inside SelectedAction.
            yield return new WizardPage
            {
                Name = "Credentials",
                InstructionText = UiStrings.PageContent_Credentials,
                ContentFunc = page => CreatePageContent("CredentialsPage"),
                UpdateAction = page => { page.IsSelectable = ExecutionMode == ExecutionMode.CreateFarm || ExecutionMode == ExecutionMode.JoinFarm; page.NextButton.IsEnabled = HasCredentials; },
                SelectedAction = page =>
                {
                    ShowTestConnection = ExecutionMode != ExecutionMode.CreateFarm || _currentConnectionProvider.ConnectionType != ConnectionType.SqlExpress;
                    UpdateTestConnectionStatus();

                    if (!HasCredentials)
                    {
                        Dispatcher.CurrentDispatcher.BeginInvoke(new Action(ShowCredentialUIPrompt), DispatcherPriority.Background);
                    }
                }
            };
            // The pages from Shadowing to EdgeSight share one pattern: they are selectable in
            // create or join mode only when the related data model flag is true, and Next is gated
            // on the fields that page needs.
            yield return new WizardPage
            {
                Name = "Shadowing",
                InstructionText = UiStrings.PageContent_ConfigureShadowing,
                ContentFunc = page => CreatePageContent("ShadowingPage"),
                UpdateAction = page => { page.IsSelectable = (ExecutionMode == ExecutionMode.CreateFarm || ExecutionMode == ExecutionMode.JoinFarm) && DataModel.IsFirstTimeServerConfigured; }
            };
            yield return new WizardPage
            {
                Name = "Power And Capacity Manager",
                InstructionText = UiStrings.PageContent_PowerAndCapacityManager,
                ContentFunc = page => CreatePageContent("PowerAndCapacityManagerPage"),
                UpdateAction = page => { page.IsSelectable = (ExecutionMode == ExecutionMode.CreateFarm || ExecutionMode == ExecutionMode.JoinFarm) && DataModel.IsPowerManagerInstalled; page.NextButton.IsEnabled = !String.IsNullOrEmpty(DataModel.PowerManagerFarmName) && !String.IsNullOrEmpty(DataModel.PowerManagerWorkloadName); }
            };
            yield return new WizardPage
            {
                Name = "Smart Auditor",
                InstructionText = UiStrings.PageContent_SmartAuditorSettings,
                ContentFunc = page => CreatePageContent("SmartAuditorPage"),
                UpdateAction = page => { page.IsSelectable = (ExecutionMode == ExecutionMode.CreateFarm || ExecutionMode == ExecutionMode.JoinFarm) && DataModel.IsSmartAuditorInstalled; page.NextButton.IsEnabled = !String.IsNullOrEmpty(DataModel.SmartAuditorServerName); }
            };
            // Next is allowed either with Active Directory chosen or with a central store location
            // entered.
            yield return new WizardPage
            {
                Name = "Obrotro Password Manager",
                InstructionText = UiStrings.PageContent_PasswordManagerSettings,
                ContentFunc = page => CreatePageContent("ObrotroPasswordManagerPage"),
                UpdateAction = page => { page.IsSelectable = (ExecutionMode == ExecutionMode.CreateFarm || ExecutionMode == ExecutionMode.JoinFarm) && DataModel.IsPasswordManagerInstalled; page.NextButton.IsEnabled = DataModel.CpmUseActiveDirectory || !String.IsNullOrEmpty(DataModel.CpmCentralStoreLocation); }
            };
            // Unlike the license server page, there is no default-port shortcut here: the port
            // text must be non-empty and the parsed port must lie in 1..65535.
            yield return new WizardPage
            {
                Name = "EdgeSight",
                InstructionText = UiStrings.PageContent_EdgeSightSettings,
                ContentFunc = page => CreatePageContent("EdgeSightPage"),
                UpdateAction = page => { page.IsSelectable = (ExecutionMode == ExecutionMode.CreateFarm || ExecutionMode == ExecutionMode.JoinFarm) && DataModel.IsEdgeSightInstalled; page.NextButton.IsEnabled = !String.IsNullOrEmpty(DataModel.EdgeSightServerName) && !String.IsNullOrEmpty(EdgeSightServerPort) && DataModel.EdgeSightServerPort > 0 && DataModel.EdgeSightServerPort <= UInt16.MaxValue; }
            };
            // Next follows IsNextButtonEnabledForAdvancedSettings, which adds the license server
            // checks only in join mode.
            yield return new WizardPage
            {
                Name = "Advanced Settings",
                InstructionText = UiStrings.PageContent_AdvancedSettings,
                ContentFunc = page => CreatePageContent("AdvancedSettingsPage"),
                UpdateAction = page => { page.IsSelectable = ExecutionMode == ExecutionMode.CreateFarm || ExecutionMode == ExecutionMode.JoinFarm; page.NextButton.IsEnabled = IsNextButtonEnabledForAdvancedSettings(); }
            };
            // Selectable only in ProvisionFarm mode.
            yield return new WizardPage
            {
                Name = "Provisioning Settings",
                InstructionText = UiStrings.PageContent_ProvisioningSettings,
                ContentFunc = page => CreatePageContent("ProvisioningSettingsPage"),
                UpdateAction = page => { page.IsSelectable = ExecutionMode == ExecutionMode.ProvisionFarm; }
            };
            // SelectedAction resets the finish flags and the cancel request, so reaching Summary
            // again after a failed or cancelled commit starts the next commit from a clean state.
            // It also fills the summary's provider settings.
            yield return new WizardPage
            {
                Name = "Summary",
                InstructionText = UiStrings.PageContent_SummaryPage,
                ContentFunc = page => CreatePageContent("SummaryPage"),
                NextButton = { Text = UiStrings.WizardPage_NextButtonText },
                SelectedAction = page => { IsFinished = false; IsFinishedWithErrors = false; DataModel.CancelCommitRequested = false; UpdateSummaryPageInfo(); }
            };
            // Entering this page starts the commit. Back shows only after a failure or a cancel
            // request, and Finish appears and is enabled once EndCommit sets IsFinished. Finish
            // closes the application through Close.
            yield return new WizardPage
            {
                Name = "Commit",
                InstructionText = UiStrings.PageContent_CommitPage,
                ContentFunc = page => CreatePageContent("CommitPage"),
                NextButton = { IsVisible = false },
                CancelButton =  { IsEnabled = false },
                FinishButton = { IsVisible = false },
                FinishFunc = wizardPage => { Close(); return true; },
                SelectedAction = page => OnCommit(),
                UpdateAction = page => { page.BackButton.IsVisible = IsFinishedWithErrors || DataModel.CancelCommitRequested; page.FinishButton.IsVisible = IsFinished; page.FinishButton.IsEnabled = IsFinished; }
            };
        }
        /// <summary>
        /// Starts at true, so a connection type outside the three cases keeps Next enabled.
        /// SqlServer needs both a server name and a database name, SqlExpress only a server name,
        /// and Oracle a TNS service name.
        /// </summary>
        private bool IsNextButtonEnabledForConnectionBasicInfo()
        {
            var nextButtonEnabled = true;
            switch (_currentConnectionProvider.ConnectionType)
            {
                case ConnectionType.SqlServer:
                    var sqlConnectionProvider = (SqlConnectionProviderViewModel)_currentConnectionProvider;
                    nextButtonEnabled = !String.IsNullOrEmpty(sqlConnectionProvider.DataModel.DatabaseServerName) && !String.IsNullOrEmpty(sqlConnectionProvider.DataModel.DatabaseName);
                    break;
                case ConnectionType.SqlExpress:
                    var sqlExpressConnectionProvider = (SqlExpressConnectionProviderViewModel)_currentConnectionProvider;
                    nextButtonEnabled = !String.IsNullOrEmpty(sqlExpressConnectionProvider.DataModel.DatabaseServerName);
                    break;
                case ConnectionType.Oracle:
                    var oracleConnectionProvider = (OracleConnectionProviderViewModel)_currentConnectionProvider;
                    nextButtonEnabled = !String.IsNullOrEmpty(oracleConnectionProvider.DataModel.TnsServiceName);
                    break;
            }
            return nextButtonEnabled;
        }
        /// <summary>
        /// The license server fields are checked here only when joining, since in create mode the
        /// license server page covers them. Unlike that page, the port text is not checked for
        /// emptiness, only the parsed number. Zone settings are required in every mode: either the
        /// default zone or a non-empty zone name.
        /// </summary>
        private bool IsNextButtonEnabledForAdvancedSettings()
        {
            var nextButtonEnabled = true;
            if (IsJoinFarm)
            {
                nextButtonEnabled = !UseExistingLicenseServer || !String.IsNullOrEmpty(DataModel.LicenseServerName) && (UseDefaultPort || (DataModel.LicenseServerPort > 0 && DataModel.LicenseServerPort <= UInt16.MaxValue));
            }

            var hasValidZoneSettings = DataModel.UseDefaultZone || !String.IsNullOrEmpty(DataModel.ZoneName);
            return nextButtonEnabled && hasValidZoneSettings;
        }
        /// <summary>
        /// During a commit, this only sets DataModel.CancelCommitRequested, which the Commit page's
        /// Back rule also reads, and turns off further cancelling. Outside a commit, it closes the
        /// application.
        /// </summary>
        private void Cancel()
        {
            if (_isCommitting)
            {
                // Set flags or call API to request user processes performed by the wizard to stop.
                DataModel.CancelCommitRequested = true;
                IsCancelAllowed = false;
                return;
            }

            var app = _container.Resolve<IApplication>();
            app.Close();
        }
        private void Close()
        {
            var app = _container.Resolve<IApplication>();
            app.Close();
        }

        #endregion // Wizard

        /// <summary>
        /// Builds both provider lists from the supported ODBC drivers. SqlExpress gets two separate
        /// view models, built with false for the new-farm list and true for the existing-farm list.
        /// Each SqlServer or Oracle driver gets one view model placed in both lists, so edits made
        /// on one path show up on the other. Drivers of other connection types are not listed.
        /// </summary>
        private void InitializeConnectionProviders()
        {
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, "InitializeConnectionProviders"))
            {
                NewFarmConnectionProviders.Clear();
                ExistingFarmConnectionProviders.Clear();

                IEnumerable<OdbcDriverInfo> drivers = DataModel.GetSupportedOdbcDrivers();
                foreach (OdbcDriverInfo supportedDriver in drivers)
                {
                    switch (supportedDriver.ConnectionType)
                    {
                        case ConnectionType.SqlExpress:

                            var sqlExpressConnectionProvider = new SqlExpressConnectionProviderViewModel(_container, supportedDriver, false);
                            NewFarmConnectionProviders.Add(sqlExpressConnectionProvider);

                            var existingSqlExpressProviderModel = new SqlExpressConnectionProviderViewModel(_container, supportedDriver, true);
                            ExistingFarmConnectionProviders.Add(existingSqlExpressProviderModel);
                            break;

                        case ConnectionType.SqlServer:

                            var sqlConnectionProvider = new SqlConnectionProviderViewModel(_container, supportedDriver);
                            NewFarmConnectionProviders.Add(sqlConnectionProvider);
                            ExistingFarmConnectionProviders.Add(sqlConnectionProvider);
                            break;

                        case ConnectionType.Oracle:

                            var oracleConnectionProvider = new OracleConnectionProviderViewModel(_container, supportedDriver);
                            NewFarmConnectionProviders.Add(oracleConnectionProvider);
                            ExistingFarmConnectionProviders.Add(oracleConnectionProvider);
                            break;
                    }
                }
            }
        }
        /// <summary>
        /// The parameter must be the name of an ExecutionMode member, or Enum.Parse throws. The Is
        /// flags drive the view, and IsJoinFarm's setter also moves SelectedAdvancedIndex. Advanced
        /// provisioning settings show only when joining with MSMQ installed. Executing Next then
        /// leaves the first page, whose own Next button is hidden.
        /// </summary>
        private void ExecutionModeChanged(object parameter)
        {
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, "ExecutionModeChanged"))
            {
                ExecutionMode = (ExecutionMode)Enum.Parse(typeof(ExecutionMode), (string)parameter);

                IsCreateFarm = ExecutionMode == ExecutionMode.CreateFarm;
                IsJoinFarm = ExecutionMode == ExecutionMode.JoinFarm;
                IsProvisionFarm = ExecutionMode == ExecutionMode.ProvisionFarm;
                IsLeaveFarm = ExecutionMode == ExecutionMode.LeaveFarm;

                ShowAdvancedProvisioningSettings = IsJoinFarm && DataModel.IsMsmqInstalled;
                Wizard.NextButton.Execute();
            }
        }
        /// <summary>
        /// Prefills the prompt with the stored credentials. It sets the title, the message and
        /// whether domain credentials are requested from the current provider's type and its
        /// AuthenticateThroughWindows setting. For Oracle, RequestDomainCredentials keeps the
        /// resolved prompt's own value.
        /// </summary>
        private void ShowCredentialUIPrompt()
        {
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, "ShowCredentialUIPrompt"))
            {
                var prompt = _container.Resolve<CredUIPromptForWindowsCredentials>();
                prompt.Data.CredentialBlob = DataModel.CredentialBlob;
                switch (_currentConnectionProvider.ConnectionType)
                {
                    case ConnectionType.SqlExpress:
                        var sqlExpressConnectionProviderViewModel = _currentConnectionProvider as SqlExpressConnectionProviderViewModel;
                        if (null != sqlExpressConnectionProviderViewModel)
                        {
                            prompt.Data.RequestDomainCredentials = sqlExpressConnectionProviderViewModel.DataModel.AuthenticateThroughWindows;
                        }
                        prompt.Data.Message = ExecutionMode == ExecutionMode.CreateFarm ? Strings.SqlExpressCredentials_Description : Strings.SqlServerCredentials_Description;
                        prompt.Data.Title = prompt.Data.RequestDomainCredentials ? Strings.SqlServerCredentialsThroughWindows_Title : Strings.SqlServerCredentialsThroughSQL_Title;
                        break;
                    case ConnectionType.SqlServer:
                        var sqlConnectionProviderViewModel = _currentConnectionProvider as SqlConnectionProviderViewModel;
                        if (null != sqlConnectionProviderViewModel)
                        {
                            prompt.Data.RequestDomainCredentials = sqlConnectionProviderViewModel.DataModel.AuthenticateThroughWindows;
                        }
                        prompt.Data.Message = Strings.SqlServerCredentials_Description;
                        prompt.Data.Title = prompt.Data.RequestDomainCredentials ? Strings.SqlServerCredentialsThroughWindows_Title : Strings.SqlServerCredentialsThroughSQL_Title;
                        break;
                    case ConnectionType.Oracle:
                        prompt.Data.Title = Strings.OracleServerCredentials_Title;
                        prompt.Data.Message = Strings.OracleServerCredentials_Description;
                        break;
                }

                var answer = prompt.Invoke();
                // Returns when the prompt yields null or false, leaving the stored credentials and
                // the test status untouched.
                if (!answer.GetValueOrDefault() || !answer.HasValue)
                {
                    return;
                }

                DataModel.CredentialBlob = prompt.Data.CredentialBlob;

                // Force user to test connection again if the credentials change.
                _currentConnectionProvider.ClearTestConnectionStatus();

                // A non-empty user name marks credentials as present and copies the user and
                // domain names for display. With SQL authentication, a supplied domain only
                // triggers a warning and DomainName is still copied. An empty user name discards
                // the blob but leaves HasCredentials as it was.
                if (!String.IsNullOrEmpty(DataModel.CredentialBlob.UserName))
                {
                    HasCredentials = true;
                    UserName = DataModel.CredentialBlob.UserName;
                    if (!prompt.Data.RequestDomainCredentials && !String.IsNullOrEmpty(DataModel.CredentialBlob.DomainName))
                    {
                        var appTitle = _container.Resolve<IApplication>().Title;
                        _container.Resolve<IMessageBox>().Show(Strings.CredUI_ShouldNotIncludeDomain, appTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    }

                    DomainName = DataModel.CredentialBlob.DomainName;
                }
                else
                {
                    DataModel.CredentialBlob = null;
                }
            }
        }
        /// <summary>
        /// Tests the connection with the current DataModel settings under a wait cursor, which the
        /// finally block restores on both paths. On success, the early return skips the failure
        /// handling below. Either way, the result is shown in a message box and stored on the
        /// current provider before UpdateTestConnectionStatus copies it for display.
        /// </summary>
        private void OnTestConnection(object obj)
        {
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, "OnTestConnection"))
            {
                string errorMessage;

                // Use a wait cursor on the mouse for the whole operation.
                var app = _container.Resolve<IApplication>();
                Cursor origCursor = app.Cursor;
                var messageBox = _container.Resolve<IMessageBox>();

                try
                {
                    app.Cursor = Cursors.Wait;
                    DataModel.TestDatabaseConnection();
                    string message = Strings.TestConnection_Passed;
                    messageBox.Show(message, app.Title, MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    _currentConnectionProvider.TestConnectionHeader = message;
                    _currentConnectionProvider.TestConnectionMessage = string.Empty;
                    UpdateTestConnectionStatus();
                    return;
                }
                catch (TestConnectionException ex)
                {
                    errorMessage = ex.Message;
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                }
                finally
                {
                    app.Cursor = origCursor;
                }

                // The message box shows the failed header, a blank line, then the exception text,
                // while the provider keeps the header and the text separately.
                string header = Strings.TestConnection_Failed;
                messageBox.Show(header + Environment.NewLine + Environment.NewLine + errorMessage, app.Title, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                _currentConnectionProvider.TestConnectionHeader = header;
                _currentConnectionProvider.TestConnectionMessage = errorMessage;
                UpdateTestConnectionStatus();
            }
        }
        /// <summary>
        /// SqlExpress and SqlServer share the SQL branch and use the current Windows user name as
        /// UserId, while Oracle takes its user name from the stored credential blob. BeginCommit is
        /// given EndCommit as its callback and null as its state.
        /// </summary>
        private void OnCommit()
        {
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, "OnCommit"))
            {
                OperationException = String.Empty;

                // We do this async in order to display messages.
                _isCommitting = true;
                switch (_currentConnectionProvider.ConnectionType)
                {
                    case ConnectionType.SqlExpress:
                    case ConnectionType.SqlServer:
                        var sqlConnectionProvider = (SqlConnectionProviderViewModel)_currentConnectionProvider;
                        sqlConnectionProvider.DataModel.UserId = Environment.UserName;
                        break;
                    case ConnectionType.Oracle:
                        var oracleConnectionProvider = (OracleConnectionProviderViewModel)_currentConnectionProvider;
                        oracleConnectionProvider.DataModel.UserId = DataModel.CredentialBlob.UserName;
                        break;
                }
                DataModel.BeginCommit(EndCommit, null);
            }
        }
        /// <summary>
        /// Clears the committing state before calling DataModel.EndCommit, so from here Cancel
        /// closes the application instead of requesting a stop, and it also turns cancelling off.
        /// An exception marks the run as finished with errors, keeps its message for the Commit
        /// page and logs it with its stack trace. IsFinished is set in every case, which shows
        /// Finish on the Commit page, plus Back after errors.
        /// </summary>
        private void EndCommit(IAsyncResult result)
        {
            using (IFunctionLogger logger = _logger.LogFunction(ClassName, "EndCommit"))
            {
                try
                {
                    IsCancelAllowed = false; // Do not allow cancel as wizard ends after the Commit method.
                    _isCommitting = false;
                    DataModel.EndCommit(result);
                }
                catch (Exception ex)
                {
                    IsFinishedWithErrors = true;
                    OperationException = ex.Message;

                    _logger.LogException(ex);
                    _logger.WriteLine();
                    _logger.WriteLine(ex.StackTrace);
                }
                finally
                {
                    IsFinished = true;
                }
            }
        }
        /// <summary>
        /// Wraps this view model in a non-focusable ContentControl, so the template named by the
        /// key binds directly to its properties. A null resource leaves the control without a
        /// template.
        /// </summary>
        private object CreatePageContent(string contentTemplateName)
        {
            return new ContentControl
            {
                Content = this,
                ContentTemplate = (DataTemplate)GetResource(contentTemplateName),
                Focusable = false
            };
        }
        /// <summary>
        /// Returns null when nothing handles RequestResource; otherwise returns whatever the
        /// handler put into args.Resource, which may also be null.
        /// </summary>
        private object GetResource(string resourceKey)
        {
            if (null != RequestResource)
            {
                var args = new ResourceRequestEventArgs(resourceKey);
                RequestResource(this, args);
                return args.Resource;
            }
            return null;
        }
        /// <summary>
        /// Every property change on this view model refreshes the wizard before the base class
        /// handles the notification, keeping each page's Next button and selectability in step with
        /// the bindings.
        /// </summary>
        protected override void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            UpdateWizard();
            base.OnPropertyChanged(sender, args);
        }
        /// <summary>
        /// The null check covers property changes raised in the constructor before Wizard is
        /// assigned.
        /// </summary>
        private void UpdateWizard()
        {
            if (null != Wizard)
            {
                Wizard.Update();
            }
        }
    }
}

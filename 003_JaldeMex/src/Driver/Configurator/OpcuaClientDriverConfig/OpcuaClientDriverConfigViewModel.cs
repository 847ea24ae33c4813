/*
 * Drives a six-page wizard that builds named OPC UA client security settings: a settings name,
 * optional user credentials, a security mode and policy, a client certificate and server
 * certificates. InitializeModel fills the fixed mode and policy lists, the client certificates
 * found by the certificate factory, and the saved settings read from an XML file beside the INI
 * file, then opens the first saved entry or falls back to defaults. Forward page moves are
 * validated, and unsecured choices skip the certificate pages. The Configure command on the last
 * page writes the settings file and, when credentials are used, stores them in secure storage and
 * grants a local Windows group access. Certificate browsing and connection tests each open, use
 * and tear down a native OPC UA session within one call.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Security.Cryptography.X509Certificates;
using System.Windows;
using System.Windows.Input;
using System.Xml.Serialization;
using ElleLix.DataStore.Consumer.V3;
using Microsoft.Win32;
using JaldeMex.Asb.Deployment.Configurator.Common;
using JaldeMex.Driver.Configurator.OpcuaClientDriverConfig.Properties;
using IWWPluginInterfaces;
using System.Management;
using System.DirectoryServices.AccountManagement;
using MoreLinq;

namespace JaldeMex.Driver.Configurator.OpcuaClientDriverConfig
{
    public sealed class OpcuaClientDriverConfigViewModel : BaseWizardViewModel
    {
        /// <summary>
        /// Page numbers of the wizard, in the same order as the Steps and IsPageSelected lists.
        /// SkipPages, ValidatePageInput and OnPageChanged cast SelectedPageIndex to this type, so
        /// reordering pages means changing all of them together.
        /// </summary>
        private enum PageIndex
        {
            Setting = 0,
            Authentication = 1,
            Security = 2,
            Client = 3,
            Server = 4,
            Finish = 5
        }

        /// <summary>
        /// Request key passed to the host's GetHostInfo, paired with the text "true" or "false", to
        /// switch the host's own Configure button.
        /// </summary>
        private const string EnableConfigureRequest = "setconfigurebuttonenabled";
        /// <summary>
        /// Cached file version of this assembly, filled on the first read of VersionString and
        /// reused afterwards.
        /// </summary>
        private string versionString;
        private ObservableCollection<OpcuaSecuritySettings> securitySettings;
        private int selectedSecuritySettingsIndex;
        private bool useExistingSettings;
        private bool securitySettingsNotEmpty;
        private bool useUserCredentials;
        private bool runClientProcessAsService;
        private bool disableEncryptedPasswordCheck;
        private SecureString userPassword;
        private SecureString userPasswordConfirm;
        private ObservableCollection<string> securityPolicies;
        private ObservableCollection<string> securityModes;
        private int selectedSecurityPolicyIndex;
        private int selectedSecurityModeIndex;
        private bool isMessageSecurityEnabled;
        private bool createTorlerenClientCertificate;
        private bool addClientCertificateToStore;
        private ObservableCollection<X509Certificate2> clientCertificates;
        private int selectedClientCertificateIndex;
        private bool useExistingClientCertificate;
        /// <summary>
        /// Filters for the client certificate import dialog; the first entry limits the list to
        /// PKCS #12 files, which can carry the private key that the import later checks for.
        /// </summary>
        private const string ClientCertificateImportFileExtension = "*.pfx";
        private const string ClientCertificateImportFileFilter = "PKCS #12 Files |*.pfx|All files (*.*)|*.*";
        private bool clientCertificatesExistInStore;
        private DelegateCommand viewClientCertificateCommand;
        private DelegateCommand exportClientCertificateCommand;
        private DelegateCommand createClientCertificateCommand;
        private DelegateCommand importClientCertificateCommand;
        private DelegateCommand browseServerCertificatesCommand;
        private DelegateCommand viewServerCertificateCommand;

        /// <summary>
        /// Server certificates are imported from DER files, which hold a certificate without a
        /// private key.
        /// </summary>
        private const string ServerCertificateImportFileExtension = "*.der";
        private const string ServerCertificateImportFileFilter = "DER Files |*.der|All files (*.*)|*.*";

        private SecureString clientCertificateFilePassword;
        private bool useConfiguredServerCertificate;
        private bool browseServerCertificates;
        private bool addServerCertificateToStore;

        /// <summary>
        /// Exports are written as DER only; the save dialog offers no other filter.
        /// </summary>
        private const string CertificateExportFileExtension = "*.der";
        private const string CertificateExportFileFilter = "DER Files |*.der";

        private DelegateCommand importServerCertificateFromFile;
        private DelegateCommand importServerCertificate;
        private ObservableCollection<X509Certificate2> serverCertificates;
        private int selectedServerCertificateIndex;
        private SecureString serverCertificateFilePassword;

        /// <summary>
        /// Certificate factory used to create, store, view and export certificates and to grant
        /// private key access. InitializeModel creates it when none is set, so every command that
        /// uses it depends on that call having run first.
        /// </summary>
        private IOpcuaClientCertificateFactory factory;
        private DelegateCommand configureCommand;

        private DelegateCommand helpCommand;
        private IHelpViewer helpViewer;
        private DelegateCommand testServerConnectionCommand;
        private bool testConnectionButtonEnabled;
        /// <summary>
        /// Step captions, one per PageIndex value and in the same order.
        /// </summary>
        private readonly ObservableCollection<string> steps = new ObservableCollection<string> { Resources.ConfigStepLogin, Resources.ConfigStepAuthentication, Resources.ConfigStepSecurity, Resources.ConfigStepClient, Resources.ConfigStepServer, Resources.ConfigStepFinish };
        /// <summary>
        /// Six flags, one per page, with the first page marked as selected at start.
        /// </summary>
        private readonly ObservableCollection<bool> isPageSelected = new ObservableCollection<bool>() { true, false, false, false, false, false };
        /// <summary>
        /// These strings start empty rather than null, so the IsNullOrEmpty checks and the string
        /// concatenation for secret ids work before any input.
        /// </summary>
        private string newSettingsName = String.Empty;
        private string userName = String.Empty;
        private string serverUrl = String.Empty;
        private string testConnectionServerUrl = String.Empty;

        /// <summary>
        /// Only hands the logger to the base wizard; the model state is built later in
        /// InitializeModel.
        /// </summary>
        public OpcuaClientDriverConfigViewModel(IWWFeatureLogger logger)
            : base(logger)
        {

        }

        public override ObservableCollection<string> Steps
        {
            get
            {
                return this.steps;
            }
        }

        public override ObservableCollection<bool> IsPageSelected
        {
            get
            {
                return this.isPageSelected;
            }
        }

        /// <summary>
        /// Moving back is allowed without checks; moving forward runs the checks for the page being
        /// left, so a failed check keeps the wizard on that page after ValidatePageInput has logged
        /// the reason.
        /// </summary>
        protected override bool OnPageChanging(bool nextPage)
        {
            return !nextPage || ValidatePageInput(SelectedPageIndex);
        }

        protected override void OnPageChanged()
        {
            // The host's own Configure button is enabled only on the Finish page.
            EnableHostConfigureButton(this.SelectedPageIndex == (int)PageIndex.Finish);
            // The connection test is switched on right after a successful
            // ApplyClientConfiguration, so any page move turns it off again until the next
            // successful configure.
            TestConnectionButtonEnabled = false;
        }

        public IWWFeatureHost Host { get; set; }

        /// <summary>
        /// Reads the file version from the file of the assembly that holds this class the first
        /// time, then returns the cached string.
        /// </summary>
        public string VersionString
        {
            get
            {
                if (this.versionString == null)
                {
                    string filePath = Assembly.GetExecutingAssembly().Location;
                    this.versionString = FileVersionInfo.GetVersionInfo(filePath).FileVersion;
                }

                return this.versionString;
            }
        }

        protected override void LogServiceStatusWarning()
        {
            // The I/O Server tag import protocol is not supported by OPC UA.
            // Do not log any warnings about it.
        }

        /// <summary>
        /// Does nothing while no host is attached; otherwise the flag is sent as text together with
        /// the EnableConfigureRequest key.
        /// </summary>
        private void EnableHostConfigureButton(bool enable)
        {
            if (this.Host != null)
            {
                Host.GetHostInfo(EnableConfigureRequest, enable ? "true" : "false", null);
            }
        }

        /// <summary>
        /// Saved settings as read by LoadSecuritySettings and extended in memory by
        /// ApplyClientConfiguration; the setter is private, so the list is replaced only inside
        /// this class.
        /// </summary>
        public ObservableCollection<OpcuaSecuritySettings> SecuritySettings
        {
            get { return securitySettings; }
            private set
            {
                securitySettings = value;
                OnPropertyChanged("SecuritySettings");
            }
        }

        /// <summary>
        /// Kept in step with SecuritySettings.Any() by InitializeModel and
        /// ApplyClientConfiguration; it is not recomputed when the list changes any other way.
        /// </summary>
        public bool SecuritySettingsNotEmpty
        {
            get { return securitySettingsNotEmpty; }
            set
            {
                securitySettingsNotEmpty = value;
                OnPropertyChanged("SecuritySettingsNotEmpty");
            }
        }

        /// <summary>
        /// A value of -1 means no saved entry is selected; SettingsName and LoadSelectedSettings
        /// both check for it before indexing SecuritySettings.
        /// </summary>
        public int SelectedSecuritySettingsIndex
        {
            get { return selectedSecuritySettingsIndex; }
            set
            {
                selectedSecuritySettingsIndex = value;
                OnPropertyChanged("SelectedSecuritySettingsIndex");
            }
        }

        /// <summary>
        /// Inverse view of UseExistingSettings: both read the same field, and setting this one
        /// raises change notices for both names so controls bound to either side show the same
        /// choice.
        /// </summary>
        public bool CreateNewSettings
        {
            get { return !useExistingSettings; }
            set
            {
                UseExistingSettings = !value;
                OnPropertyChanged("CreateNewSettings");
            }
        }
        
        public bool UseExistingSettings
        {
            get { return useExistingSettings; }
            set
            {
                useExistingSettings = value;
                OnPropertyChanged("UseExistingSettings");
            }
        }

        /// <summary>
        /// Holds the choice between creating a client certificate and importing one from a file;
        /// ImportClientCertificateFromFile reads and writes its inverse.
        /// </summary>
        public bool CreateTorlerenClientCertificate
        {
            get { return createTorlerenClientCertificate; }
            set
            {
                createTorlerenClientCertificate = value;
                OnPropertyChanged("CreateTorlerenClientCertificate");
            }
        }

        public bool ImportClientCertificateFromFile
        {
            get { return !CreateTorlerenClientCertificate; }
            set
            {
                CreateTorlerenClientCertificate = !value;
                OnPropertyChanged("ImportClientCertificateFromFile");
            }
        }

        public bool AddClientCertificateToStore
        {
            get { return addClientCertificateToStore; }
            set
            {
                addClientCertificateToStore = value;
                OnPropertyChanged("AddClientCertificateToStore");
            }
        }

        /// <summary>
        /// BrowseCertificatesFromServer and ImportServerCertificateFromFile form the same kind of
        /// inverse pair over one field.
        /// </summary>
        public bool BrowseCertificatesFromServer
        {
            get { return browseServerCertificates; }
            set
            {
                browseServerCertificates = value;
                OnPropertyChanged("BrowseCertificatesFromServer");
            }
        }

        public bool ImportServerCertificateFromFile
        {
            get { return !BrowseCertificatesFromServer; }
            set
            {
                BrowseCertificatesFromServer = !value;
                OnPropertyChanged("ImportServerCertificateFromFile");
            }
        }

        public bool AddServerCertificateToStore
        {
            get { return addServerCertificateToStore; }
            set
            {
                addServerCertificateToStore = value;
                OnPropertyChanged("AddServerCertificateToStore");
            }
        }

        /// <summary>
        /// Resolves the name used for the settings file entry and for the secret ids. With
        /// UseExistingSettings true and index 1 it returns the second saved entry's name; with
        /// UseExistingSettings true but index -1 it falls through, and since CreateNewSettings is
        /// then false it returns an empty string; with new settings it returns NewSettingsName. It
        /// raises no change notice of its own.
        /// </summary>
        public string SettingsName
        {
            get
            {
                if (UseExistingSettings && SelectedSecuritySettingsIndex != -1)
                {
                    return SecuritySettings[SelectedSecuritySettingsIndex].Name;
                }

                return CreateNewSettings ? NewSettingsName : string.Empty;
            }
        }

        public string NewSettingsName
        {
            get { return newSettingsName; }
            set
            {
                newSettingsName = value;
                OnPropertyChanged("NewSettingsName");
            }
        }

        public bool UseUserCredentials
        {
            get { return useUserCredentials; }
            set
            {
                useUserCredentials = value;
                OnPropertyChanged("UseUserCredentials");
            }
        }

        public bool RunClientProcessAsService
        {
            get { return runClientProcessAsService; }
            set
            {
                runClientProcessAsService = value;
                OnPropertyChanged("RunClientProcessAsService");
            }
        }

        public bool DisableEncryptedPasswordCheck
        {
            get { return disableEncryptedPasswordCheck; }
            set
            {
                disableEncryptedPasswordCheck = value;
                OnPropertyChanged("DisableEncryptedPasswordCheck");
            }
        }

        public string UserName
        {
            get { return userName; }
            set
            {
                userName = value;
                OnPropertyChanged("UserName");
            }
        }

        /// <summary>
        /// Password kept as a SecureString; StoreUserAuthenticationData turns it into plain text
        /// only when handing it to secure storage.
        /// </summary>
        public SecureString UserPassword
        {
            get { return userPassword; }
            set
            {
                userPassword = value;
                OnPropertyChanged("UserPassword");
            }
        }

        /// <summary>
        /// Must equal UserPassword when credentials are used, which ValidatePageInput checks on the
        /// Authentication page. After ReadUserAuthenticationData both properties refer to the same
        /// instance.
        /// </summary>
        public SecureString UserPasswordConfirm
        {
            get { return userPasswordConfirm; }
            set
            {
                userPasswordConfirm = value;
                OnPropertyChanged("UserPasswordConfirm");
            }
        }

        /// <summary>
        /// Password for the PKCS #12 file being imported; a null value is passed on as an empty
        /// string.
        /// </summary>
        public SecureString ClientCertificateFilePassword
        {
            get { return clientCertificateFilePassword; }
            set
            {
                clientCertificateFilePassword = value;
                OnPropertyChanged("ClientCertificateFilePassword");
            }
        }

        public SecureString ServerCertificateFilePassword
        {
            get { return serverCertificateFilePassword; }
            set
            {
                serverCertificateFilePassword = value;
                OnPropertyChanged("ServerCertificateFilePassword");
            }
        }

        /// <summary>
        /// Certificate details saved with the settings entry. SetClientCertificateThumbprint fills
        /// or clears all five together and LoadSelectedSettings copies them from a saved entry; as
        /// auto-properties they raise no change notices.
        /// </summary>
        public string ClientCertificateThumbprint { get; set; }
        public string ClientCertificateSubjectName { get; set; }
        public string ClientCertificateFriendlyName { get; set; }
        public string ClientCertificateStoreLocation { get; set; }
        public string ClientCertificateStoreName { get; set; }

        /// <summary>
        /// Certificates found by the factory at initialization plus any created or imported since;
        /// SelectedClientCertificateIndex is a position in this list.
        /// </summary>
        public ObservableCollection<X509Certificate2> ClientCertificates
        {
            get { return clientCertificates; }
            private set
            {
                clientCertificates = value;
                OnPropertyChanged("ClientCertificates");
            }
        }

        /// <summary>
        /// Replaced as a whole by BrowseServerCertificates and ResetSettings rather than edited in
        /// place.
        /// </summary>
        public ObservableCollection<X509Certificate2> ServerCertificates
        {
            get { return serverCertificates; }
            private set
            {
                serverCertificates = value;
                OnPropertyChanged("ServerCertificates");
            }
        }

        /// <summary>
        /// Fixed list set in InitializeModel; its entry at index 0 is "None", which the mode setter
        /// relies on when it forces the policy index to 0.
        /// </summary>
        public ObservableCollection<string> SecurityPolicies
        {
            get { return securityPolicies; }
            private set
            {
                securityPolicies = value;
                OnPropertyChanged("SecurityPolicies");
            }
        }

        public ObservableCollection<string> SecurityModes
        {
            get { return securityModes; }
            private set
            {
                securityModes = value;
                OnPropertyChanged("SecurityModes");
            }
        }

        /// <summary>
        /// Each change re-runs SetClientCertificateThumbprint so the saved certificate details
        /// follow the current security selection.
        /// </summary>
        public int SelectedSecurityPolicyIndex
        {
            get { return selectedSecurityPolicyIndex; }
            set
            {
                selectedSecurityPolicyIndex = value;
                OnPropertyChanged("SelectedSecurityPolicyIndex");
                SetClientCertificateThumbprint();
            }
        }

        /// <summary>
        /// Looks up the mode text by position, so SecurityModes must already be filled and the
        /// index must fall inside it, since First() throws on an empty sequence. Example: index 0
        /// gives "None", which turns message security off, resets the policy to index 0 and then
        /// clears the certificate details; index 1 or 2 turns message security on.
        /// </summary>
        public int SelectedSecurityModeIndex
        {
            get { return selectedSecurityModeIndex; }
            set
            {
                selectedSecurityModeIndex = value;
                OnPropertyChanged("SelectedSecurityModeIndex");
                var selectedSecurityMode = SecurityModes.Skip(value).First();
                IsMessageSecurityEnabled = !selectedSecurityMode.Equals("None");
                if (!IsMessageSecurityEnabled)
                {
                    SelectedSecurityPolicyIndex = 0;
                }
                SetClientCertificateThumbprint();
            }
        }

        /// <summary>
        /// Each change re-reads the chosen certificate into the five detail properties through
        /// SetClientCertificateThumbprint.
        /// </summary>
        public int SelectedClientCertificateIndex
        {
            get { return selectedClientCertificateIndex; }
            set
            {
                selectedClientCertificateIndex = value;
                OnPropertyChanged("SelectedClientCertificateIndex");
                SetClientCertificateThumbprint();
            }
        }

        public int SelectedServerCertificateIndex
        {
            get { return selectedServerCertificateIndex; }
            set
            {
                selectedServerCertificateIndex = value;
                OnPropertyChanged("SelectedServerCertificateIndex");
            }
        }

        /// <summary>
        /// Derived from the mode by the SelectedSecurityModeIndex setter: true for any mode other
        /// than "None".
        /// </summary>
        public bool IsMessageSecurityEnabled
        {
            get { return isMessageSecurityEnabled; }
            set
            {
                isMessageSecurityEnabled = value;
                OnPropertyChanged("IsMessageSecurityEnabled");
            }
        }

        /// <summary>
        /// Shares its field with CreateClientCertificate as an inverse pair. Choosing the
        /// configured certificate also marks certificates as present in the store, and every change
        /// refreshes the certificate details.
        /// </summary>
        public bool UseConfiguredClientCertificate
        {
            get { return useExistingClientCertificate; }
            set
            {
                useExistingClientCertificate = value;
                OnPropertyChanged("UseConfiguredClientCertificate");
                if (value)
                {
                    // Client certificates must be available in store
                    ClientCertificatesExistInStore = true;
                }
                SetClientCertificateThumbprint();
            }
        }

        public bool CreateClientCertificate
        {
            get { return !useExistingClientCertificate; }
            set
            {
                UseConfiguredClientCertificate = !value;
                OnPropertyChanged("CreateClientCertificate");
            }
        }

        public bool ClientCertificatesExistInStore
        {
            get { return clientCertificatesExistInStore; }
            set
            {
                clientCertificatesExistInStore = value;
                OnPropertyChanged("ClientCertificatesExistInStore");
            }
        }

        public string ServerUrl
        {
            get { return serverUrl; }
            set
            {
                serverUrl = value;
                OnPropertyChanged("ServerUrl");
            }
        }

        /// <summary>
        /// Endpoint used by TestServerConnection; BrowseServerCertificates uses ServerUrl instead.
        /// </summary>
        public string TestConnectionServerUrl
        {
            get
            {
                return testConnectionServerUrl;
            }
            set
            {
                testConnectionServerUrl = value;
                OnPropertyChanged("TestConnectionServerUrl");
            }
        }

        /// <summary>
        /// Commands are created on first read and reused afterwards. The view, export and import
        /// commands return without action when the selected index is -1, and their can-execute
        /// predicates return true.
        /// </summary>
        public ICommand ViewClientCertificateCommand
        {
            get
            {
                return viewClientCertificateCommand ?? (viewClientCertificateCommand = new DelegateCommand(
                    p =>
                    {
                        if (SelectedClientCertificateIndex != -1)
                        {
                            X509Certificate2 selectedCertificate = ClientCertificates[SelectedClientCertificateIndex];
                            if (selectedCertificate != null)
                            {
                                this.factory.ViewCertificateInformation(selectedCertificate);
                            }
                        }
                    },
                    p => true));
            }
        }

        public ICommand ViewServerCertificateCommand
        {
            get
            {
                return viewServerCertificateCommand ?? (viewServerCertificateCommand = new DelegateCommand(
                    p =>
                    {
                        if (SelectedServerCertificateIndex != -1)
                        {
                            X509Certificate2 selectedCertificate = ServerCertificates[SelectedServerCertificateIndex];
                            if (selectedCertificate != null)
                            {
                                this.factory.ViewCertificateInformation(selectedCertificate);
                            }
                        }
                    },
                    p => true));
            }
        }

        /// <summary>
        /// Stores the certificate chosen from the browsed list, as opposed to
        /// ImportServerCertificateFromFileCommand, which reads one from disk.
        /// </summary>
        public ICommand ImportServerCertificateCommand
        {
            get
            {
                return importServerCertificate ?? (importServerCertificate = new DelegateCommand(
                    p =>
                    {
                        if (SelectedServerCertificateIndex != -1)
                        {
                            X509Certificate2 selectedCertificate = ServerCertificates[SelectedServerCertificateIndex];
                            if (selectedCertificate != null)
                            {
                                ImportServerCertificateToStore(selectedCertificate);
                            }
                        }
                    },
                    p => true));
            }
        }

        public ICommand ExportClientCertificateCommand
        {
            get
            {
                return exportClientCertificateCommand ?? (exportClientCertificateCommand = new DelegateCommand(
                    p =>
                    {
                        if (SelectedClientCertificateIndex != -1)
                        {
                            X509Certificate2 selectedCertificate = ClientCertificates[SelectedClientCertificateIndex];
                            if (selectedCertificate != null)
                            {
                                ExportCertificateAndCAToFile(selectedCertificate);
                            }
                        }
                    },
                    p => true));
            }
        }

        /// <summary>
        /// Runs CreateCertificate, which also selects the new certificate and switches to the
        /// configured-certificate choice.
        /// </summary>
        public ICommand CreateClientCertificateCommand
        {
            get
            {
                return createClientCertificateCommand ?? (createClientCertificateCommand = new DelegateCommand(
                    p => { CreateCertificate(); },
                    p => true));
            }
        }

        public ICommand ImportClientCertificateCommand
        {
            get
            {
                return importClientCertificateCommand ?? (importClientCertificateCommand = new DelegateCommand(
                    p => ImportClientCertificateToStore(),
                    p => true));
            }
        }

        public ICommand BrowseServerCertificatesCommand
        {
            get
            {
                return browseServerCertificatesCommand ?? (browseServerCertificatesCommand = new DelegateCommand(
                    p => BrowseServerCertificates(),
                    p => true));
            }
        }

        public ICommand TestServerConnectionCommand
        {
            get
            {
                return testServerConnectionCommand ?? (testServerConnectionCommand = new DelegateCommand(
                    p => TestServerConnection(),
                    p => true));
            }
        }

        /// <summary>
        /// UseConfiguredServerCertificate and ImportServerCertificate are another inverse pair over
        /// one field; ResetSettings selects the configured side.
        /// </summary>
        public bool UseConfiguredServerCertificate
        {
            get { return useConfiguredServerCertificate; }
            set
            {
                useConfiguredServerCertificate = value;
                OnPropertyChanged("UseConfiguredServerCertificate");
            }
        }

        public bool ImportServerCertificate
        {
            get { return !UseConfiguredServerCertificate; }
            set
            {
                UseConfiguredServerCertificate = !value;
                OnPropertyChanged("ImportServerCertificate");
            }
        }

        /// <summary>
        /// Set true by a successful configure and cleared on every page change.
        /// </summary>
        public bool TestConnectionButtonEnabled
        {
            get { return testConnectionButtonEnabled; }
            set
            {
                testConnectionButtonEnabled = value;
                OnPropertyChanged("TestConnectionButtonEnabled");
            }
        }

        /// <summary>
        /// When defaultFilePath names an existing folder, the dialog opens there with no file name;
        /// otherwise it opens in the path's folder with its file name filled in. ShowDialog returns
        /// a nullable bool, and both null and false (cancel) produce an empty string, which callers
        /// treat as no selection.
        /// </summary>
        private static string ShowOpenFileDialog(string defaultFilePath, string fileExtension, string fileFilter)
        {
            var isDirectory = Directory.Exists(defaultFilePath);
            var dialog = new OpenFileDialog
            {
                InitialDirectory = isDirectory ? defaultFilePath : Path.GetDirectoryName(defaultFilePath),
                Filter = fileFilter,
                AddExtension = true,
                CheckPathExists = true,
                DefaultExt = fileExtension,
                FileName = isDirectory ? String.Empty : Path.GetFileName(defaultFilePath),
            };

            var retVal = dialog.ShowDialog();
            return !retVal.HasValue || !retVal.Value ? String.Empty : dialog.FileName;
        }

        /// <summary>
        /// Same folder handling as ShowOpenFileDialog, but the suggested file name comes from the
        /// caller and only the DER filter is offered.
        /// </summary>
        private static string ShowExportFileDialog(string defaultFilePath, string defaultFileName)
        {
            var isDirectory = Directory.Exists(defaultFilePath);
            var dialog = new SaveFileDialog
            {
                InitialDirectory = isDirectory ? defaultFilePath : Path.GetDirectoryName(defaultFilePath),
                Filter = CertificateExportFileFilter,
                AddExtension = true,
                CheckPathExists = true,
                DefaultExt = CertificateExportFileExtension,
                FileName = defaultFileName,
            };

            var retVal = dialog.ShowDialog();
            return !retVal.HasValue || !retVal.Value ? String.Empty : dialog.FileName;
        }

        /// <summary>
        /// The current user's documents folder, used as the starting folder for every file dialog
        /// here.
        /// </summary>
        private static string DefaultFilePath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Personal); }
        }

        /// <summary>
        /// Reads a certificate from a chosen file and stores it through
        /// ImportServerCertificateToStore.
        /// </summary>
        public ICommand ImportServerCertificateFromFileCommand
        {
            get
            {
                return importServerCertificateFromFile ?? (importServerCertificateFromFile = new DelegateCommand(
                    p => ImportServerCertificateFromFileToStore(),
                    p => true));
            }
        }

        /// <summary>
        /// Order matters: the new self-signed certificate is stored first, then its key is opened
        /// to the drivers group, and only then is it added and selected. Selecting it before
        /// setting UseConfiguredClientCertificate means the SetClientCertificateThumbprint call
        /// made by that setter reads this new entry.
        /// </summary>
        private void CreateCertificate()
        {
            // The wait cursor is set here and put back at the end of the method.
            var originalCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
            X509Certificate2 certificate = factory.GetSelfSignedClientCertificate();
            factory.AddCertificateToStore(certificate);
            AddCertificatePrivateKeyPrivileges(certificate);
            ClientCertificates.Add(certificate);
            SelectedClientCertificateIndex = ClientCertificates.IndexOf(certificate);
            UseConfiguredClientCertificate = true;
            LogMessage(Resources.CmdIssueClientCertificateOkLongMessage, Resources.CmdIssueClientCertificateOkShortMessage, Resources.CmdIssueClientCertificateOkAction);
            Mouse.OverrideCursor = originalCursor;
        }

        private void ImportClientCertificateToStore()
        {
            // Select client certificate file to import
            var filePath = ShowOpenFileDialog(DefaultFilePath, ClientCertificateImportFileExtension, ClientCertificateImportFileFilter).Trim();
            // An empty path means the dialog was cancelled, so nothing is imported.
            if (!string.IsNullOrEmpty(filePath))
            {
                // In .NET 4.5 client certificate constructor throws file not found exception 
                // if X509KeyStorageFlags.UserKeySet or X509KeyStorageFlags.MachineKeySet is
                // not specified.
                var originalCursor = Mouse.OverrideCursor;
                Mouse.OverrideCursor = Cursors.Wait;
                try
                {
                    // MachineKeySet places the private key in the machine key store rather than
                    // the user profile, Exportable lets it be exported again, and PersistKeySet
                    // keeps the key container after the objects are released.
                    const X509KeyStorageFlags StorageFlags =
                        X509KeyStorageFlags.MachineKeySet |
                        X509KeyStorageFlags.Exportable |
                        X509KeyStorageFlags.PersistKeySet;

                    // A null password is treated as no password.
                    var passwordString = (ClientCertificateFilePassword != null) ? SecureStringToString(ClientCertificateFilePassword) : String.Empty;
                    var certificates = new X509Certificate2Collection();
                    certificates.Import(filePath, passwordString, StorageFlags);

                    // Find the client certificate based on the ApplicationURI
                    var applicationUri = "urn:" + Dns.GetHostName() + ":" + Constants.OpcuaClientCertificateSubjectAlternativeNamePostfix;
                    // The certificate kept is the one whose URL name equals "urn:", the host name,
                    // a colon and the fixed postfix, and that has a private key. If several match,
                    // the loop keeps the last; if none match, the variable stays null and the
                    // failure message is logged.
                    X509Certificate2 clientCertificate = null;
                    foreach (var certificate in certificates)
                    {
                        var certificateApplicationUri = certificate.GetNameInfo(X509NameType.UrlName, false);
                        if ((certificateApplicationUri != null) && certificateApplicationUri.Equals(applicationUri) && certificate.HasPrivateKey)
                        {
                            clientCertificate = certificate;
                        }
                    }

                    if (clientCertificate != null)
                    {
                        // A missing friendly name is replaced by the simple name from the subject,
                        // which later also becomes the suggested export file name.
                        if (string.IsNullOrEmpty(clientCertificate.FriendlyName))
                        {
                            clientCertificate.FriendlyName = clientCertificate.GetNameInfo(X509NameType.SimpleName, true); //use SimpleName from subject name
                        }

                        factory.AddCertificateToStore(clientCertificate);

                        // Import the issuing CA certificate of a CA signed client certificate into cert store
                        if (clientCertificate.Subject != clientCertificate.Issuer)
                        {
                            // Issuers are matched by subject name only, excluding the client
                            // certificate itself by thumbprint, so several certificates with that
                            // subject would all be stored.
                            foreach (var caCertificate in certificates)
                            {
                                if (caCertificate.Thumbprint != clientCertificate.Thumbprint && clientCertificate.Issuer == caCertificate.Subject)
                                {
                                    factory.AddCertificateToStore(caCertificate);
                                }
                            }
                        }

                        // Added and selected only after it is stored; the index and flag setters
                        // then fill the certificate details from it.
                        ClientCertificates.Add(clientCertificate);
                        SelectedClientCertificateIndex = ClientCertificates.IndexOf(clientCertificate);
                        UseConfiguredClientCertificate = true;
                        LogMessage(Resources.CmdImportClientCertificateOkLongMessage, Resources.CmdImportClientCertificateOkShortMessage, Resources.CmdImportClientCertificateOkAction);
                        // Private key access is granted after the success message, and its result
                        // is not checked here.
                        AddCertificatePrivateKeyPrivileges(clientCertificate);
                    }
                    else
                    {
                        LogMessage(Resources.CmdImportClientCertificateFailLongMessage, Resources.CmdImportClientCertificateFailShortMessage, Resources.CmdImportClientCertificateFailAction);
                    }
                }
                catch (CryptographicException exception)
                {
                    // Crypto failures such as a wrong password or an unreadable file are logged,
                    // with the stack trace as the long text.
                    LogMessage(exception.StackTrace, Resources.CmdImportClientCertificateFail + ": " + exception.Message.Trim(), Resources.CmdImportCertificateFailAction, "Error");
                }

                Mouse.OverrideCursor = originalCursor;
            }
        }

        /// <summary>
        /// Opens a temporary native session against ServerUrl with no settings name or
        /// configuration folder, collects the certificates the server returns, and tears the
        /// session down before returning.
        /// </summary>
        private void BrowseServerCertificates()
        {
            var originalCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;

            NativeMethods.InitOpc();
            var uaConnection = NativeMethods.CreateUaConnection();
            NativeMethods.SetConfiguration(uaConnection, ServerUrl, null, null);

            var certificates = new List<X509Certificate2> ();
            int certificateSize;
            IntPtr certificatePointer;
            // The native side hands back one certificate at a time as a size and a pointer; a
            // false result from the first call means nothing came back, and the failure message is
            // logged.
            var hasMoreData = NativeMethods.BrowseServerCertificateFirst(uaConnection,  out certificateSize, out certificatePointer);
            if (hasMoreData)
            {
                while (hasMoreData)
                {
                    // The bytes are copied into a managed array of the reported size before
                    // X509Certificate2 parses them.
                    var certificateArray = new byte[certificateSize];
                    Marshal.Copy(certificatePointer, certificateArray, 0, certificateSize);
                    try
                    {
                        // Bytes that do not parse throw a CryptographicException, which is logged
                        // so browsing continues with the next certificate.
                        var certificate = new X509Certificate2(certificateArray);
                        if (string.IsNullOrEmpty(certificate.FriendlyName))
                        {
                            certificate.FriendlyName = certificate.GetNameInfo(X509NameType.SimpleName, true); //use SimpleName from subject name
                        }
                        // Repeated certificates are dropped by thumbprint, so three returned
                        // copies of the same certificate yield one list entry.
                        if (!certificates.Any(c => c.Thumbprint != null && c.Thumbprint.Equals(certificate.Thumbprint)))
                        {
                            certificates.Add(certificate);
                        }
                    }
                    catch (CryptographicException exception)
                    {
                        LogMessage(exception.StackTrace, Resources.CmdInvalidServerCertificateAction + ": " + exception.Message.Trim(), Resources.CmdInvalidServerCertificateAction, "Error");
                    }
                    hasMoreData = NativeMethods.BrowseServerCertificateNext(uaConnection, out certificateSize, out certificatePointer);
                }
                // The list is replaced rather than merged with an earlier browse, and the first
                // certificate is preselected when there is one.
                ServerCertificates = new ObservableCollection<X509Certificate2>(certificates);
                if (certificates.Any())
                {
                    SelectedServerCertificateIndex = 0;
                }
                LogMessage(Resources.CmdBrowseServerCertificateOkLongMessage, Resources.CmdBrowseServerCertificateOkShortMessage, Resources.CmdBrowseServerCertificateOkAction);
            }
            else
            {
                LogMessage(Resources.CmdBrowseServerCertificateFailLongMessage, Resources.CmdBrowseServerCertificateFailShortMessage, Resources.CmdBrowseServerCertificateFailAction, "Error");
            }

            NativeMethods.DestroyUaConnection(uaConnection);
            NativeMethods.ExitOpc();

            // When the first browse call returned nothing, the list from an earlier browse would
            // still be shown, so it is cleared here.
            if (!certificates.Any())
            {
                ServerCertificates = new ObservableCollection<X509Certificate2>();
            }

            Mouse.OverrideCursor = originalCursor;
        }

        /// <summary>
        /// Makes one connection attempt through the native layer using the test URL, the resolved
        /// settings name and the configuration folder, then logs a message chosen by the returned
        /// status.
        /// </summary>
        private void TestServerConnection()
        {
            var originalCursor = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;

            var driverConfigIniFile = new IniFile();
            // The configuration folder comes from the CONFIG key in the CTEDIT section of the INI
            // file, with a backslash appended.
            var driverConfigFilename = driverConfigIniFile.IniReadValue("CTEDIT", "CONFIG") + "\\";

            // Establish communication and read endpoints from selected server
            NativeMethods.InitOpc();
            var uaConnection = NativeMethods.CreateUaConnection();
            NativeMethods.SetConfiguration(uaConnection, TestConnectionServerUrl, SettingsName, driverConfigFilename);
            uint result;
            // result carries a numeric detail for the failure; it is formatted into the
            // connection, endpoint and server certificate messages.
            var status = (ServerConnectionStatus)NativeMethods.TestServerConnection(uaConnection, out result);

            switch (status)
            {
                case ServerConnectionStatus.ConnectionOk:
                    LogMessage(Resources.CmdConnectionOkLongMessage, Resources.CmdConnectionOkShortMessage, Resources.CmdConnectionOkAction);
                    break;
                case ServerConnectionStatus.ConnectionFailure:
                    LogMessage(
                            String.Format(Resources.CmdConnectionFailLongMessage, result),
                            String.Format(Resources.CmdConnectionFailShortMessage, result),
                            Resources.CmdConnectionFailureAction, "Error");
                    break;
                case ServerConnectionStatus.ConfigurationFileCouldNotBeOpened:
                    LogMessage(Resources.CmdConnectionSettingsFileOpeningFailureLongMessage, Resources.CmdConnectionSettingsFileOpeningFailureShortMessage, Resources.CmdConnectionSettingsFileOpeningFailureAction, "Error");
                    break;
                case ServerConnectionStatus.ConfigurationFileCouldNotBeParsed:
                    LogMessage(Resources.CmdConnectionSettingsFileParsingFailureLongMessage, Resources.CmdConnectionSettingsFileParsingFailureShortMessage, Resources.CmdConnectionSettingsFileParsingFailureAction, "Error");
                    break;
                case ServerConnectionStatus.AdsFailure:
                    LogMessage(Resources.CmdConnectionADSFailureLongMessage, Resources.CmdConnectionADSFailureShortMessage, Resources.CmdConnectionADSFailureAction, "Error");
                    break;
                case ServerConnectionStatus.RetrievingEndpointFailure:
                    LogMessage(String.Format(Resources.CmdConnectionEndpointRetrievingFailureLongMessage, result),
                               String.Format(Resources.CmdConnectionEndpointRetrievingFailureShortMessage, result),
                               Resources.CmdConnectionEndpointRetrievingFailureAction, "Error");
                    break;
                case ServerConnectionStatus.ClientCertificateFailure:
                    LogMessage(Resources.CmdConnectionClientCertificateFailureLongMessage, Resources.CmdConnectionClientCertificateFailureShortMessage, Resources.CmdConnectionClientCertificateFailureAction, "Error");
                    break;
                case ServerConnectionStatus.ServerCertificateFailure:
                    LogMessage(String.Format(Resources.CmdConnectionServerCertificateFailureLongMessage, result), String.Format(Resources.CmdConnectionServerCertificateFailureShortMessage, result), Resources.CmdConnectionServerCertificateFailureAction, "Error");
                    break;
                // Any status value not listed in ServerConnectionStatus falls back to the general
                // connection failure message.
                default:
                    LogMessage(
                            String.Format(Resources.CmdConnectionFailLongMessage, result),
                            String.Format(Resources.CmdConnectionFailShortMessage, result),
                            Resources.CmdConnectionFailureAction, "Error");
                    break;
            }

            // Teardown mirrors setup: the connection is destroyed before the OPC layer is exited.
            NativeMethods.DestroyUaConnection(uaConnection);
            NativeMethods.ExitOpc();

            Mouse.OverrideCursor = originalCursor;
        }

        /// <summary>
        /// Shared by the browsed-list import and the file import; a CryptographicException from
        /// storing is logged instead of thrown.
        /// </summary>
        private void ImportServerCertificateToStore(X509Certificate2 certificate)
        {
            try
            {
                factory.AddCertificateToStore(certificate);
                LogMessage(Resources.CmdImportServerCertificateOkLongMessage, Resources.CmdImportServerCertificateOkShortMessage, Resources.CmdImportServerCertificateOkAction);
            }
            catch (CryptographicException exception)
            {
                LogMessage(exception.StackTrace, exception.Message.Trim(), Resources.CmdImportCertificateFailAction, "Error");
            }
        }

        private void ImportServerCertificateFromFileToStore()
        {
            // Select server certificate file to import
            var filePath = ShowOpenFileDialog(DefaultFilePath, ServerCertificateImportFileExtension, ServerCertificateImportFileFilter).Trim();
            if (!string.IsNullOrEmpty(filePath))
            {
                try
                {
                    // The password is passed even for DER files; a null password becomes an empty
                    // string.
                    var passwordString = (ServerCertificateFilePassword != null) ? SecureStringToString(ServerCertificateFilePassword) : String.Empty;
                    var certificate = new X509Certificate2(filePath, passwordString);
                    ImportServerCertificateToStore(certificate);
                }
                catch (CryptographicException exception)
                {
                    LogMessage(exception.StackTrace, exception.Message.Trim(), Resources.CmdImportCertificateFailAction, "Error");
                }
            }
        }

        private void ExportCertificateAndCAToFile(X509Certificate2 certificate)
        {
            // The friendly name with its spaces removed becomes the suggested file name, so "My
            // Client Cert" suggests MyClientCert.
            string defaultFileName = certificate.FriendlyName.Replace(" ", string.Empty); // Remove whitespace, if any
            var filePath = ShowExportFileDialog(DefaultFilePath, defaultFileName);
            if (!string.IsNullOrEmpty(filePath))
            {
                try
                {
                    // Writing the file is left to the factory; crypto errors from it are logged.
                    factory.ExportCertificateAndCA(certificate, filePath);
                    LogMessage(Resources.CmdExportClientCertificateOkLongMessage, Resources.CmdExportClientCertificateOkShortMessage, Resources.CmdExportClientCertificateOkAction);
                }
                catch (CryptographicException exception)
                {
                    LogMessage(exception.StackTrace, exception.Message.Trim(), Resources.CmdExportCertificateFailAction, "Error");
                }
            }
        }

        public ICommand ConfigureCommand
        {
            get
            {
                return configureCommand ?? (configureCommand = new DelegateCommand(
                    p => ExecuteConfigureOnUserInterface(),
                    p => CanExecuteConfigureCommand));
            }
        }

        /// <summary>
        /// True on the last page only: with six pages that is index 5, the Finish page.
        /// </summary>
        public bool CanExecuteConfigureCommand
        {
            get { return this.PageCount - 1 == this.SelectedPageIndex; }
        }

        public ICommand HelpCommand
        {
            get
            {
                return helpCommand ?? (helpCommand = new DelegateCommand(
                    p =>
                    {
                        try
                        {
                            // Opens a fixed topic inside the help file; a Win32Exception from the
                            // viewer is logged as a warning instead of being raised.
                            this.HelpViewer.ShowHelp("OPCUA.chm::/OPCUA_Certificate_Configuration.htm");
                        }
                        catch (Win32Exception)
                        {
                            LogMessage(
                                string.Format(CultureInfo.InvariantCulture, Resources.CmdHelpFailedLongMessage, "OPCUA.chm::/OPCUA_Certificate_Configuration.htm"),
                                Resources.CmdHelpFailedShortMessage,
                                Resources.CmdHelpFailedAction, "Warning");
                        }
                    },
                    p => true));
            }
        }

        /// <summary>
        /// The help base folder is the BIN value from the INI file when an INI path is found;
        /// otherwise it is two levels above this assembly, so an assembly at root\Bin\x.dll gives
        /// root.
        /// </summary>
        private static string BaseHelpFile
        {
            get
            {
                var iniReadValue = new IniFile();
                if (!string.IsNullOrEmpty(iniReadValue.Path))
                {
                    return iniReadValue.IniReadValue("CTEDIT", "BIN");
                }

                return Path.GetDirectoryName(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));
            }
        }

        /// <summary>
        /// Created on the first help request from BaseHelpFile and reused after that.
        /// </summary>
        private IHelpViewer HelpViewer
        {
            get { return helpViewer ?? (helpViewer = WWFeatureHelper.CreateHelpViewer(BaseHelpFile)); }
        }

        /// <summary>
        /// Returns the page to show in place of pageIndex. Both lookups run for every page, so the
        /// lists must be filled. When mode or policy is "None", index 3 (Client) becomes 5 (Finish)
        /// and index 4 (Server) becomes 2 (Security); every other index comes back unchanged.
        /// </summary>
        protected override int SkipPages(int pageIndex)
        {
            var selectedSecurityPolicy = SecurityPolicies.Skip(SelectedSecurityPolicyIndex).First();
            var selectedSecurityMode = SecurityModes.Skip(SelectedSecurityModeIndex).First();

            var unsecuredSecurityModeSelected = selectedSecurityMode.Equals("None") || selectedSecurityPolicy.Equals("None");

            switch ((PageIndex)pageIndex)
            {
                case PageIndex.Setting:
                    break;
                case PageIndex.Authentication:
                    break;
                case PageIndex.Security:
                    break;
                case PageIndex.Client:
                    if (unsecuredSecurityModeSelected)
                    {
                        pageIndex += 2;     // Skip client and server pages
                    }
                    break;
                case PageIndex.Server:
                    if (unsecuredSecurityModeSelected)
                    {
                        pageIndex -= 2;     // Skip server and client pages
                    }
                    break;
                case PageIndex.Finish:
                    break;
            }

            return pageIndex;
        }

        /// <summary>
        /// Starts from defaults and overlays the selected saved entry. The policy is applied before
        /// the mode, so a saved "None" mode can still force the policy back to index 0. A saved
        /// policy or mode text that is not in the lists leaves the default index in place.
        /// </summary>
        public void LoadSelectedSettings()
        {
            ResetSettings();

            if (SelectedSecuritySettingsIndex != -1)
            {
                var currentSettings = SecuritySettings[SelectedSecuritySettingsIndex];
                UseUserCredentials = currentSettings.UseUserCredentials;
                RunClientProcessAsService = currentSettings.RunClientProcessAsService;
                DisableEncryptedPasswordCheck = currentSettings.DisableEncryptedPasswordCheck;
                var securityPolicyIndex = SecurityPolicies.IndexOf(currentSettings.SecurityPolicy);
                if (securityPolicyIndex != -1)
                {
                    SelectedSecurityPolicyIndex = securityPolicyIndex;
                }

                var securityModeIndex = SecurityModes.IndexOf(currentSettings.SecurityMode);
                if (securityModeIndex != -1)
                {
                    SelectedSecurityModeIndex = securityModeIndex;
                }

                // The saved certificate is matched by thumbprint among the certificates found now,
                // and its saved details are copied only on a match. Without a match the first
                // available certificate is selected; with none at all the index becomes -1 and the
                // store flag is set.
                var selectedClientCertificate = ClientCertificates.FirstOrDefault(c => c.Thumbprint == currentSettings.ClientCertificateThumbprint);
                if (selectedClientCertificate != null)
                {
                    SelectedClientCertificateIndex = ClientCertificates.IndexOf(selectedClientCertificate);
                    ClientCertificateThumbprint = currentSettings.ClientCertificateThumbprint;
                    ClientCertificateSubjectName = currentSettings.ClientCertificateSubjectName;
                    ClientCertificateFriendlyName = currentSettings.ClientCertificateFriendlyName;
                    ClientCertificateStoreLocation = currentSettings.ClientCertificateStoreLocation;
                    ClientCertificateStoreName = currentSettings.ClientCertificateStoreName;
                }
                else if (ClientCertificates.Any())
                {
                    SelectedClientCertificateIndex = 0;
                    AddClientCertificateToStore = false;
                }
                else
                {
                    SelectedClientCertificateIndex = -1;
                    AddClientCertificateToStore = true; // Always add the client certificate so that it is one of the PKI trusted certificates for sure
                }

                // Secrets are looked up by SettingsName, which points at this entry only while
                // UseExistingSettings is true, as InitializeModel sets before calling here.
                if (UseUserCredentials)
                {
                    ReadUserAuthenticationData();
                }
            }
        }

        /// <summary>
        /// Fills the five certificate details from the selected certificate when message security
        /// is on and a configured certificate is used, and clears them otherwise. In that middle
        /// branch SelectedClientCertificateIndex must point into ClientCertificates. The store
        /// location and name are written as fixed text.
        /// </summary>
        public void SetClientCertificateThumbprint()
        {
            if (!IsMessageSecurityEnabled)
            {
                ClientCertificateThumbprint = string.Empty;
                ClientCertificateSubjectName = string.Empty;
                ClientCertificateFriendlyName = string.Empty;
                ClientCertificateStoreLocation = string.Empty;
                ClientCertificateStoreName = string.Empty;
            }
            else if(UseConfiguredClientCertificate)
            {
                var clientCertificate = ClientCertificates[SelectedClientCertificateIndex];
                if (clientCertificate != null)
                {
                    ClientCertificateThumbprint = clientCertificate.Thumbprint;
                    ClientCertificateSubjectName = clientCertificate.SubjectName.Name;
                    ClientCertificateFriendlyName = clientCertificate.FriendlyName;
                    ClientCertificateStoreLocation = "StoreName.LocalMachine";
                    ClientCertificateStoreName = "StoreName.My";
                }
            }
            else
            {
                ClientCertificateThumbprint = string.Empty;
                ClientCertificateSubjectName = string.Empty;
                ClientCertificateFriendlyName = string.Empty;
                ClientCertificateStoreLocation = string.Empty;
                ClientCertificateStoreName = string.Empty;
            }
        }

        /// <summary>
        /// Skips everything once IsInitialized is true. The order is required: the mode and policy
        /// lists must exist before ResetSettings or LoadSelectedSettings set their indexes, the
        /// factory before certificates are searched, and the saved settings before
        /// SecuritySettingsNotEmpty is computed.
        /// </summary>
        protected override void InitializeModel()
        {
            if (!IsInitialized)
            {
                GotoFirstPage();

                SecurityPolicies = new ObservableCollection<string>() { "None", "Basic256", "Basic128Rsa15", "Basic256Sha256", "Aes128Sha256RsaOaep", "Aes256Sha256RsaPss" };
                SecurityModes = new ObservableCollection<string>() { "None", "SignAndEncrypt", "Sign" };

                if (factory == null)
                {
                    factory = new OpcuaClientCertificateFactory();
                }

                // Each result of the factory search, which is given null, is turned into an
                // X509Certificate2.
                var clientCertificates = factory.FindOpcuaCertificates(null).Select(x => x.GetCertificate());
                ClientCertificates = new ObservableCollection<X509Certificate2>(clientCertificates);

                LoadSecuritySettings();
                SecuritySettingsNotEmpty = SecuritySettings.Any();
                // With saved settings the first entry is opened in existing-settings mode; without
                // any, the wizard starts in new-settings mode from defaults.
                if (SecuritySettingsNotEmpty)
                {
                    UseExistingSettings = true;
                    SelectedSecuritySettingsIndex = 0;
                    LoadSelectedSettings();
                }
                else
                {
                    UseExistingSettings = false;
                    SelectedSecuritySettingsIndex = -1;
                    ResetSettings();
                }

                // The wizard reports NotConfigured until ApplyClientConfiguration sets a new
                // status.
                Status = StatusEnum.NotConfigured;
            }
        }

        /// <summary>
        /// The mode is reset first: index 0 turns message security off, so the certificate index
        /// changes below clear the details instead of reading the list, which is why setting -1
        /// below does not index it.
        /// </summary>
        public void ResetSettings()
        {
            SelectedSecurityModeIndex = 0;
            SelectedSecurityPolicyIndex = 0;

            // With certificates available the first one is selected and used; with none, the index
            // is -1 and the wizard switches to creating one.
            if (ClientCertificates.Any())
            {
                SelectedClientCertificateIndex = 0;
                AddClientCertificateToStore = false;
                CreateClientCertificate = false;
            }
            else
            {
                SelectedClientCertificateIndex = -1;
                AddClientCertificateToStore = true; // Always add the client certificate so that it is one of the PKI trusted certificates for sure
                CreateClientCertificate = true;
            }

            UseConfiguredServerCertificate = true;
            AddServerCertificateToStore = false;
            ServerCertificates = new ObservableCollection<X509Certificate2>();
            SelectedServerCertificateIndex = -1;

            UseUserCredentials = false;
            RunClientProcessAsService = false;
            DisableEncryptedPasswordCheck = false;
            UserName = String.Empty;
            // Nulls rather than empty SecureStrings; the validation checks treat null and empty
            // alike.
            UserPassword = null;
            UserPasswordConfirm = null;
        }

        /// <summary>
        /// SelectedPageIndex is set directly on the UI thread and through a blocking
        /// Dispatcher.Invoke from any other thread.
        /// </summary>
        private void GotoFirstPage()
        {
            if (SelectedPageIndex != 0)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    SelectedPageIndex = 0;
                }
                else
                {
                    // Goto first page on main application user interface thread
                    // due to falling other threads renders modal user dialog.
                    Application.Current.Dispatcher.Invoke(() => { SelectedPageIndex = 0; });
                }
            }
        }

        /// <summary>
        /// Runs ApplyClientConfiguration on the UI thread and stores its result in Status;
        /// Dispatcher.Invoke blocks the calling thread until it finishes.
        /// </summary>
        private void ExecuteConfigureOnUserInterface()
        {
            Application.Current.Dispatcher.Invoke(() => { Status = ApplyClientConfiguration(); });
        }

        /// <summary>
        /// Checks only the page being left; returns false after logging the first problem found,
        /// and true for pages without checks, including Server.
        /// </summary>
        private bool ValidatePageInput(int pageIndex)
        {
            switch ((PageIndex)pageIndex)
            {
                case PageIndex.Setting:
                    if (String.IsNullOrEmpty(SettingsName))
                    {
                        LogMessage(Resources.CmdUserSettingNameFailLongMessage, Resources.CmdUserSettingNameFailShortMessage, Resources.CmdUserSettingNameFailAction, "Error");
                        return false;
                    }
                    // Duplicate new names are rejected ignoring case, so "line1" is refused when
                    // "Line1" exists, while ApplyClientConfiguration matches names with exact
                    // case.
                    if (CreateNewSettings && SecuritySettings.Any(s => s.Name.Equals(NewSettingsName, StringComparison.OrdinalIgnoreCase)))
                    {
                        LogMessage(Resources.CmdUserSettingDuplicateNameFailLongMessage, Resources.CmdUserSettingDuplicateNameFailShortMessage, Resources.CmdUserSettingDuplicateNameFailAction, "Error");
                        return false;
                    }
                    break;
                case PageIndex.Authentication:
                    if (UseUserCredentials)
                    {
                        // Both password fields must be non-empty before they are compared.
                        if (String.IsNullOrEmpty(UserName) || UserPassword == null || UserPassword.Length == 0 || UserPasswordConfirm == null || UserPasswordConfirm.Length == 0)
                        {
                            LogMessage(Resources.CmdUserCredFailLongMessage, Resources.CmdUserCredFailShortMessage, Resources.CmdUserCredFailAction, "Error");
                            return false;
                        }
                        // EqualTo compares the two SecureString values; a mismatch blocks the
                        // page.
                        if (!UserPassword.EqualTo(UserPasswordConfirm))
                        {
                            LogMessage(Resources.PasswordMismatchLongMessage, Resources.PasswordMismatchShortMessage, Resources.PasswordMismatchAction, "Error");
                            return false;
                        }
                    }
                    break;
                case PageIndex.Security:
                    var selectedSecurityPolicy = SecurityPolicies.Skip(SelectedSecurityPolicyIndex).First();
                    var selectedSecurityMode = SecurityModes.Skip(SelectedSecurityModeIndex).First();
                    // A signing or encrypting mode needs a real policy: Sign with policy None is
                    // rejected, while None with Basic256 passes this check.
                    if (!selectedSecurityMode.Equals("None") && selectedSecurityPolicy.Equals("None"))
                    {
                        LogMessage(Resources.SecurityPolicyInvalidLongMessage, Resources.SecurityPolicyInvalidShortMessage, Resources.SecurityPolicyInvalidAction, "Error");
                        return false;
                    }
                    // Credentials with mode None are refused unless DisableEncryptedPasswordCheck
                    // is on.
                    if (selectedSecurityMode.Equals("None") && UseUserCredentials && !DisableEncryptedPasswordCheck)
                    {
                        LogMessage(Resources.SecurityModeInvalidLongMessage, Resources.SecurityModeInvalidShortMessage, Resources.SecurityModeInvalidAction, "Error");
                        return false;
                    }
                    break;
                case PageIndex.Client:
                    // A certificate must be selected to leave the Client page; -1 means none is
                    // selected.
                    if (SelectedClientCertificateIndex == -1)
                    {
                        LogMessage(Resources.ClientCertificateInvalidLongMessage, Resources.ClientCertificateInvalidShortMessage, Resources.ClientCertificateInvalidAction, "Error");
                        return false;
                    }
                    break;
                case PageIndex.Finish:
                    // No input to validate on finish page
                    break;
            }

            return true;
        }

        /// <summary>
        /// Reads the list from the settings file, opened for reading while other readers and
        /// writers stay allowed; a missing file leaves the list empty.
        /// </summary>
        private void LoadSecuritySettings()
        {
            var settings = new List<OpcuaSecuritySettings>();
            var filePath = GetSettingsFilePath();
            FileStream fileStream = null;

            try
            {
                // Read settings file
                var ser = new XmlSerializer(typeof(List<OpcuaSecuritySettings>));
                fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                using (TextReader reader = new StreamReader(fileStream))
                {
                    fileStream = null;  // StreamReader now owns the file handle.
                    settings = ser.Deserialize(reader) as List<OpcuaSecuritySettings>;
                }
            }
            catch (FileNotFoundException)
            {
                // Do nothing
            }
            finally
            {
                // The stream is disposed here only when the reader never took it over, so it is
                // not disposed twice.
                if (fileStream != null)
                {
                    fileStream.Dispose();
                }
            }

            // A new collection replaces the old one, so the view rebinds through the
            // SecuritySettings change notice.
            SecuritySettings = new ObservableCollection<OpcuaSecuritySettings>();
            foreach (var setting in settings)
            {
                SecuritySettings.Add(setting);
            }
        }

        /// <summary>
        /// Queries WMI for the start account of the service with that name; if several rows came
        /// back, the last would win, and null is returned when no row is found.
        /// </summary>
        private string GetTorlerenRuntimeManagerServiceAccountName()
        {
            string serviceAccount = null;
            var serviceSelectQuery = new SelectQuery("select startname from Win32_Service where name = 'Torleren Runtime Manager'");
            using (var searcher = new ManagementObjectSearcher(serviceSelectQuery))
            {
                foreach (var service in searcher.Get())
                {
                    var mo = (ManagementObject)service;
                    serviceAccount = (string)mo["startname"];
                }
            }
            return serviceAccount;
        }
 
        /// <summary>
        /// Joins the folder of the INI file with the settings file name; returns an empty string
        /// when no INI path is known.
        /// </summary>
        private string GetSettingsFilePath()
        {
            var filePath = String.Empty;
            var iniFile = new IniFile();
            if (!String.IsNullOrEmpty(iniFile.Path))
            {
                var ctedit = Path.GetDirectoryName(iniFile.Path);
                if (!String.IsNullOrEmpty(ctedit))
                {
                    filePath = Path.Combine(ctedit, Constants.SecuritySettingsFileName);
                }
            }

            return filePath;
        }

        /// <summary>
        /// Finds the Windows account the client process runs as: the current user when not running
        /// as a service, otherwise the service's start account. The three built-in service accounts
        /// are found by SID as group principals; other names are searched on this machine, then in
        /// the domain. Every failure is logged and leaves the result null.
        /// </summary>
        private Principal GetIoServerPrincipal()
        {
            Principal ioServerPrincipal = null;
            try
            {
                using (var pc = new PrincipalContext(ContextType.Machine))
                {
                    if (!RunClientProcessAsService)
                    {
                        ioServerPrincipal = UserPrincipal.Current;
                    }
                    else
                    {
                        var serviceAccount = GetTorlerenRuntimeManagerServiceAccountName();
                        if (serviceAccount != null)
                        {
                            // "S-1-5-18" == LocalSystem, "S-1-5-19" == NT AUTHORITY\LocalService, "S-1-5-20" == NT AUTHORITY\NetworkService
                            if (serviceAccount.Equals("LocalSystem"))
                            {
                                ioServerPrincipal = GroupPrincipal.FindByIdentity(pc, IdentityType.Sid, "S-1-5-18");
                            }
                            else if (serviceAccount.Equals("NT AUTHORITY\\LocalService"))
                            {
                                ioServerPrincipal = GroupPrincipal.FindByIdentity(pc, IdentityType.Sid, "S-1-5-19");
                            }
                            else if (serviceAccount.Equals("NT AUTHORITY\\NetworkService"))
                            {
                                ioServerPrincipal = GroupPrincipal.FindByIdentity(pc, IdentityType.Sid, "S-1-5-20");
                            }
                            else
                            {
                                // The machine lookup comes first, and the domain lookup below runs
                                // only when it finds nothing.
                                ioServerPrincipal = UserPrincipal.FindByIdentity(pc, serviceAccount);
                                // Handle service accounts that are in the form of DOMAIN\WorkStationi$
                                if (ioServerPrincipal == null)
                                {
                                    try
                                    {
                                        using (var pcd = new PrincipalContext(ContextType.Domain))
                                        {
                                            ioServerPrincipal = UserPrincipal.FindByIdentity(pcd, serviceAccount);
                                        }
                                    }
                                    catch (Exception addingDriverGroupException)
                                    {
                                        LogMessage(addingDriverGroupException.StackTrace, addingDriverGroupException.Message.Trim(), Resources.CmdAddTorlerenDriversGroupFailAction);
                                    }
                                }
                            }

                            if (ioServerPrincipal == null)
                            {
                                LogMessage(String.Format(Resources.CmdFindIOServerUserAccountFailLongMessage, serviceAccount), 
                                           String.Format(Resources.CmdFindIOServerUserAccountFailShortMessage, serviceAccount), String.Format(Resources.CmdFindIOServerUserAccountFailAction, serviceAccount), "Error");
                            }
                        }
                        else
                        {
                            LogMessage(Resources.CmdFindTorlerenServiceAccountFailLongMessage, Resources.CmdFindTorlerenServiceAccountFailShortMessage, Resources.CmdFindTorlerenServiceAccountFailAction, "Error");
                        }
                    }
                }
            }
            catch (PrincipalExistsException exception)
            {
                LogMessage(exception.StackTrace, exception.Message.Trim(), Resources.CmdGetIoServerAccountAction, "Error");
            }
            catch (PrincipalOperationException exception)
            {
                LogMessage(exception.StackTrace, exception.Message.Trim(), Resources.CmdGetIoServerAccountAction, "Error");
            }
            catch (Exception exception)
            {
                LogMessage(exception.StackTrace, exception.Message.Trim(), Resources.CmdGetIoServerAccountAction, "Error");
            }

            return ioServerPrincipal;
        }

        /// <summary>
        /// Makes sure the local drivers group exists, creating it when absent, and that the client
        /// account is a member. The group SID is returned even when the account cannot be found,
        /// but the result is then false; true comes back only with both SIDs set.
        /// </summary>
        private bool AddTorlerenDriversGroupAndUser(out IdentityReference torlerenDriversGroupIdentityReference,
                                                        out IdentityReference ioServerIdentityReference)
        {
            torlerenDriversGroupIdentityReference = null;
            ioServerIdentityReference = null;
            var success = false;
            try
            {
                using (var pc = new PrincipalContext(ContextType.Machine))
                {
                    // GetIoServerPrincipal may return null; the using statement accepts that, and
                    // the null case returns false after the group step.
                    using (var ioServer = GetIoServerPrincipal())
                    {
                        // Check if Torleren.Driver.Users group already exists
                        var torlerenDriversGroup = GroupPrincipal.FindByIdentity(pc, IdentityType.Name, Constants.TorlerenDriverWindowsGroup);
                        if (torlerenDriversGroup == null)
                        {
                            torlerenDriversGroup = new GroupPrincipal(pc)
                            {
                                Name = Constants.TorlerenDriverWindowsGroup,
                                Description = "Torleren.Driver.Users"
                            };
                            torlerenDriversGroup.Save();
                            LogMessage(Resources.CmdAddTorlerenDriversGroupOkLongMessage, Resources.CmdAddTorlerenDriversGroupOkShortMessage, Resources.CmdAddTorlerenDriversGroupOkAction);
                        }

                        torlerenDriversGroupIdentityReference = torlerenDriversGroup.Sid;

                        if (ioServer == null)
                        {
                            return false;
                        }

                        // Add I/O Server user to Torleren.Driver.Users group if not already added
                        if (!ioServer.IsMemberOf(torlerenDriversGroup))
                        {
                            // Add user to group
                            torlerenDriversGroup.Members.Add(ioServer);
                            // Membership is added only when missing, and adding it saves the group
                            // again and logs a success and a warning.
                            torlerenDriversGroup.Save();
                            LogMessage(String.Format(Resources.CmdAddIOServerAccountOkLongMessage, ioServer.Name), String.Format(Resources.CmdAddIOServerAccountOkShortMessage, ioServer.Name), String.Format(Resources.CmdAddIOServerAccountOkAction, ioServer.Name));
                            LogMessage(String.Format(Resources.CmdAddCurrentlyLoggedInUserWarningLongMessage, ioServer.Name), String.Format(Resources.CmdAddCurrentlyLoggedInUserWarningShortMessage, ioServer.Name), String.Format(Resources.CmdAddCurrentlyLoggedInUserWarningAction, ioServer.Name), "Warning");
                        }

                        ioServerIdentityReference = ioServer.Sid;

                        success = true;
                    }
                }
            }
            catch (PrincipalExistsException exception)
            {
                LogMessage(exception.StackTrace, exception.Message.Trim(), Resources.CmdAddTorlerenDriversGroupFailAction, "Error");
            }
            catch (PrincipalOperationException exception)
            {
                LogMessage(exception.StackTrace, exception.Message.Trim(), Resources.CmdAddTorlerenDriversGroupFailAction, "Error");
            }
            catch (Exception exception)
            {
                LogMessage(exception.StackTrace, exception.Message.Trim(), Resources.CmdAddTorlerenDriversGroupFailAction, "Error");
            }

            return success;
        }

        /// <summary>
        /// Grants read access on the certificate's private key to the drivers group, and only when
        /// the group and member step succeeded; returns false otherwise.
        /// </summary>
        private bool AddCertificatePrivateKeyPrivileges(X509Certificate2 certificate)
        {
            IdentityReference torlerenDriverUsersGroupSid = null;
            IdentityReference ioServerUserSid = null;

            var retVal = AddTorlerenDriversGroupAndUser(out torlerenDriverUsersGroupSid, out ioServerUserSid);
            if (retVal)
            {
                factory.GrantPrivateKeyReadPermissions(certificate, torlerenDriverUsersGroupSid);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Secret ids are a fixed prefix plus SettingsName, so an entry named Line1 has ids ending
        /// in UserName.Line1 and Password.Line1. Storage is tested first, user name and password
        /// are set only when both reads succeed, and the confirm field then shares the password
        /// instance.
        /// </summary>
        private void ReadUserAuthenticationData()
        {
            var userNameSecretId = "Torleren.OPCUA.Client.Driver.UserName." + SettingsName;
            var passwordSecretId = "Torleren.OPCUA.Client.Driver.Password." + SettingsName;

            var result = SecureStorage.TestConnection().Result;
            if (result == ResultCode.Success)
            {
                GetSecretResult userNameResult = SecureStorage.GetSecret(userNameSecretId);
                GetSecretResult passwordResult = SecureStorage.GetSecret(passwordSecretId);

                if (userNameResult.Result != ResultCode.Success || passwordResult.Result != ResultCode.Success)
                {
                    LogMessage(Resources.CmdReadUserCredentialsFailLongMessage, Resources.CmdReadUserCredentialsFailShortMessage, Resources.CmdReadUserCredentialsFailAction, "Error");
                }
                else
                {
                    UserName = userNameResult.Value;
                    UserPassword = StringToSecureString(passwordResult.Value);
                    UserPasswordConfirm = UserPassword;
                }
            }
            else
            {
                LogMessage(Resources.CmdTestAdsConnectionFailLongMessage, Resources.CmdTestAdsConnectionFailShortMessage, Resources.CmdTestAdsConnectionFailAction, "Error");
            }
        }

        /// <summary>
        /// The drivers group step must succeed before anything is written, because the access rule
        /// added later names that group. Both secrets are written, then the group gets read and
        /// write on each; any failed step logs and returns false.
        /// </summary>
        private bool StoreUserAuthenticationData()
        {
            IdentityReference torlerenDriverUsersGroupSid = null;
            IdentityReference ioServerUserSid = null;

            var torlerenDriverUsersGroupCreated = AddTorlerenDriversGroupAndUser(out torlerenDriverUsersGroupSid, out ioServerUserSid);
            if (!torlerenDriverUsersGroupCreated)
            {
                LogMessage(Resources.CmdAddTorlerenDriversGroupAndIOServerUserLongMessage, Resources.CmdAddTorlerenDriversGroupAndIOServerUserShortMessage, Resources.CmdAddTorlerenDriversGroupAndIOServerUserFailAction, "Error");
                return false;
            }

            var userNameSecretId = "Torleren.OPCUA.Client.Driver.UserName." + SettingsName;
            var passwordSecretId = "Torleren.OPCUA.Client.Driver.Password." + SettingsName;

            var result = SecureStorage.TestConnection().Result;
            if (result == ResultCode.Success)
            {
                StorageResult userNameResult = SecureStorage.SetSecretAsAdministratorsGroup(userNameSecretId, UserName);
                // The password is turned into a plain string for storage, so UserPassword must be
                // non-null here.
                StorageResult passwordResult = SecureStorage.SetSecretAsAdministratorsGroup(passwordSecretId, SecureStringToString(UserPassword));

                if (userNameResult.Result != ResultCode.Success || passwordResult.Result != ResultCode.Success)
                {
                    LogMessage(Resources.CmdWriteUserCredentialsFailLongMessage, Resources.CmdWriteUserCredentialsFailShortMessage, Resources.CmdWriteUserCredentialsFailAction, "Error");
                    return false;
                }

                var torlerenDriversUserGroupAccess = AccessControlEntry.CreateForGroup(
                    Constants.TorlerenDriverWindowsGroup, AccessMask.Read | AccessMask.Write);

                var resultPassword = SecureStorage.AddAccessRule(passwordSecretId, torlerenDriversUserGroupAccess);
                var resultUser = SecureStorage.AddAccessRule(userNameSecretId, torlerenDriversUserGroupAccess);

                if (resultPassword.Result != ResultCode.Success || resultUser.Result != ResultCode.Success)
                {
                    LogMessage(Resources.CmdWriteUserCredentialsFailLongMessage, Resources.CmdWriteUserCredentialsFailShortMessage, Resources.CmdWriteUserCredentialsFailAction, "Error");
                    return false;
                }
            }
            else
            {
                LogMessage(Resources.CmdTestAdsConnectionFailLongMessage, Resources.CmdTestAdsConnectionFailShortMessage, Resources.CmdTestAdsConnectionFailAction, "Error");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates or updates the entry named SettingsName, writes the whole list to the settings
        /// file, stores credentials when used, and switches the wizard to edit that entry. Returns
        /// Configured only when the file was written and, with credentials, the secrets were
        /// stored; otherwise Error.
        /// </summary>
        private StatusEnum ApplyClientConfiguration()
        {
            var status = StatusEnum.Error;

            var selectedSecurityPolicy = SecurityPolicies.Skip(SelectedSecurityPolicyIndex).First();
            var selectedSecurityMode = SecurityModes.Skip(SelectedSecurityModeIndex).First();

            // Exact-case name match: an existing entry is updated in place, otherwise a new entry
            // is appended.
            if (SecuritySettings.Any(s => s.Name.Equals(SettingsName)))
            {
                var securitySettings = SecuritySettings.First(s => s.Name.Equals(SettingsName));
                securitySettings.Name = SettingsName;
                securitySettings.UseUserCredentials = UseUserCredentials;
                securitySettings.RunClientProcessAsService = RunClientProcessAsService;
                securitySettings.DisableEncryptedPasswordCheck = DisableEncryptedPasswordCheck;
                securitySettings.SecurityPolicy = selectedSecurityPolicy;
                securitySettings.SecurityMode = selectedSecurityMode;
                securitySettings.ClientCertificateThumbprint = ClientCertificateThumbprint;
                securitySettings.ClientCertificateSubjectName = ClientCertificateSubjectName;
                securitySettings.ClientCertificateFriendlyName = ClientCertificateFriendlyName;
                securitySettings.ClientCertificateStoreLocation = ClientCertificateStoreLocation;
                securitySettings.ClientCertificateStoreName = ClientCertificateStoreName;
            }
            else
            {
                var newSecuritySettings = new OpcuaSecuritySettings
                {
                    Name = SettingsName,
                    UseUserCredentials = UseUserCredentials,
                    RunClientProcessAsService = RunClientProcessAsService,
                    DisableEncryptedPasswordCheck = DisableEncryptedPasswordCheck,
                    SecurityPolicy = selectedSecurityPolicy,
                    SecurityMode = selectedSecurityMode,
                    ClientCertificateThumbprint = ClientCertificateThumbprint,
                    ClientCertificateSubjectName = ClientCertificateSubjectName,
                    ClientCertificateFriendlyName = ClientCertificateFriendlyName,
                    ClientCertificateStoreLocation = ClientCertificateStoreLocation,
                    ClientCertificateStoreName = ClientCertificateStoreName
                };

                SecuritySettings.Add(newSecuritySettings);
            }

            var settings = SecuritySettings.ToList();
            var ser = new XmlSerializer(typeof(List<OpcuaSecuritySettings>));
            try
            {
                using (TextWriter writer = new StreamWriter(GetSettingsFilePath()))
                {
                    // Reversing before DistinctBy keeps the last entry for each name. Example: [A,
                    // B, A2], with A2 named like A, reverses to [A2, B, A], becomes [A2, B] and
                    // reverses back to [B, A2]. Only the file is de-duplicated; the in-memory list
                    // is left as is.
                    settings.Reverse();     // Distinct below keeps the first one
                    var uniqueSecurityConfigs = settings.DistinctBy(s => s.Name).Reverse().ToList();
                    ser.Serialize(writer, uniqueSecurityConfigs);
                }

                // The file is already written here, so a credential storage failure leaves the
                // settings saved but the status Error.
                if (!UseUserCredentials || (UseUserCredentials && StoreUserAuthenticationData()))
                {
                    // Inform user configuration is complete
                    LogMessage(Resources.CmdConfigureOkLongMessage, Resources.CmdConfigureOkShortMessage, Resources.CmdConfigureOkAction);
                    status = StatusEnum.Configured;
                    TestConnectionButtonEnabled = true;
                }

                // Update the configuration lists
                SecuritySettingsNotEmpty = SecuritySettings.Any();
                // The entry is found by SettingsName while the wizard is still in new-settings
                // mode, then selected; once UseExistingSettings is set, SettingsName resolves
                // through the selected index, so clearing NewSettingsName leaves it unchanged.
                var newlyAddedSettings = SecuritySettings.First(s => s.Name.Equals(SettingsName));
                SelectedSecuritySettingsIndex = SecuritySettings.IndexOf(newlyAddedSettings);
                UseExistingSettings = true;
                NewSettingsName = string.Empty;
            }
            catch (IOException exception)
            {
                // File errors, serializer errors (which XmlSerializer reports as
                // InvalidOperationException) and crypto errors are logged and leave the status
                // Error.
                LogMessage(exception.StackTrace, exception.Message.Trim(), Resources.CmdADSFailAction, "Error");
            }
            catch(InvalidOperationException exception)
            {
                LogMessage(exception.StackTrace, exception.Message.Trim(), Resources.CmdWriteFileFailAction, "Error");
            }
            catch(CryptographicException exception)
            {
                LogMessage(exception.StackTrace, exception.Message.Trim(), Resources.CmdImportCertificateFailAction, "Error");
            }

            return status;
        }

        /// <summary>
        /// Copies the secure value into unmanaged memory, builds a managed string from it, and
        /// zeroes and frees the unmanaged copy in the finally block.
        /// </summary>
        public string SecureStringToString(SecureString value)
        {
            var valuePtr = IntPtr.Zero;
            try
            {
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }

        /// <summary>
        /// NetworkCredential builds a SecureString from the plain text; the user name given to it
        /// is not used.
        /// </summary>
        public SecureString StringToSecureString(string password)
        {
            return new NetworkCredential(string.Empty, password).SecurePassword;
        }

        /// <summary>
        /// Checked only while EnableConfigurationOptions is true; then it requires a settings name,
        /// a user name and both passwords, whether or not UseUserCredentials is set.
        /// </summary>
        public override bool HasErrors
        {
            get
            {
                var hasErrors = false;
                if (EnableConfigurationOptions)
                {
                    hasErrors = String.IsNullOrEmpty(SettingsName) || String.IsNullOrEmpty(UserName) ||
                                UserPassword == null || UserPassword.Length == 0 || UserPasswordConfirm == null ||
                                UserPasswordConfirm.Length == 0;
                }

                return hasErrors;
            }
        }

        /// <summary>
        /// Returns messages for one property per call, matched by name through PropertySupport; any
        /// other name yields an empty list. The password fields reuse the credentials message.
        /// </summary>
        public override System.Collections.IEnumerable GetErrors(string propertyName)
        {
            var errors = new List<string>();

            if (PropertySupport.MatchPropertyName(propertyName, () => SettingsName))
            {
                if (String.IsNullOrEmpty(SettingsName))
                {
                    errors.Add(Resources.CmdUserSettingNameFailLongMessage);
                }
            }
            else if (PropertySupport.MatchPropertyName(propertyName, () => UserName))
            {
                if (String.IsNullOrEmpty(UserName))
                {
                    errors.Add(Resources.CmdUserCredFailLongMessage);
                }
            }
            else if (PropertySupport.MatchPropertyName(propertyName, () => UserPassword))
            {
                if (UserPassword == null || UserPassword.Length == 0)
                {
                    errors.Add(Resources.CmdUserCredFailLongMessage);
                }
            }

            else if (PropertySupport.MatchPropertyName(propertyName, () => UserPasswordConfirm))
            {
                if (UserPasswordConfirm == null || UserPasswordConfirm.Length == 0)
                {
                    errors.Add(Resources.CmdUserCredFailLongMessage);
                }
            }

            return errors;
        }

        /// <summary>
        /// Integer codes from the native TestServerConnection call, cast directly, so these numbers
        /// decide which message TestServerConnection shows.
        /// </summary>
        private enum ServerConnectionStatus : int
        {
            ConnectionOk = 0,
            ConnectionFailure = 1,
            ConfigurationFileCouldNotBeOpened = 2,
            ConfigurationFileCouldNotBeParsed = 3,
            AdsFailure = 4,
            RetrievingEndpointFailure = 5,
            ClientCertificateFailure = 6,
            ServerCertificateFailure = 7
        }
    }
}

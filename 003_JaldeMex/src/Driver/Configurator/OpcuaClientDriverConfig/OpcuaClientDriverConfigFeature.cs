/*
 * Implements the installer host's feature interface on top of the configurator view model, and is
 * itself the wizard's view. The constructor builds the feature logger and the view model before
 * InitializeComponent. The host's calls are passed on to them: setting Host reaches both,
 * GetAttribute reads the view model's status and version, and Configure runs its command.
 * Code-behind handlers move between pages and hand PasswordBox secrets to the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using IWWPluginInterfaces;
using JaldeMex.Asb.Deployment.Configurator.Common;

namespace JaldeMex.Driver.Configurator.OpcuaClientDriverConfig
{
    /// <summary>
    /// The installer feature that the installer host loads: it runs the OPC UA client driver
    /// configurator and reports to the host through the feature logger. The feature is itself the
    /// wizard's view, which the host shows in its own window.
    /// </summary>
    public partial class OpcuaClientDriverConfigFeature : UserControl, IWWFeature
    {
        private const string FeatureName = "OPC UA Client Driver";

        private readonly WWFeatureLogger logger;
        private readonly OpcuaClientDriverConfigViewModel viewModel;
        private IWWFeatureHost host;

        public OpcuaClientDriverConfigFeature()
        {
            this.logger = new WWFeatureLogger(Constants.TorlerenScadaProductName, FeatureName);
            this.viewModel = new OpcuaClientDriverConfigViewModel(this.logger);
            this.InitializeComponent();
        }

        public bool ConfigurationAllowed
        {
            get { return true; }
        }

        public IWWFeatureHost Host
        {
            get
            {
                return this.host;
            }

            set
            {
                this.host = value;
                // The logger drops lines until it has a host, so logging starts once the host is
                // set here.
                this.logger.Host = value;
                this.viewModel.Host = value;
            }
        }

        public string GetAttribute(string attributename)
        {
            AttributeNameEnum attribute;
            // Attribute names are matched to AttributeNameEnum without regard to case. An unknown
            // name, or a member not handled below, gives an empty string.
            if (!Enum.TryParse(attributename, true, out attribute))
            {
                return string.Empty;
            }

            switch (attribute)
            {
                case AttributeNameEnum.Status:
                    return this.viewModel.Status.ToString();
                case AttributeNameEnum.FeatureName:
                    return FeatureName;
                case AttributeNameEnum.ProductName:
                    return Constants.TorlerenScadaProductName;
                case AttributeNameEnum.VersionString:
                    return this.viewModel.VersionString;
                default:
                    return string.Empty;
            }
        }

        public void Configure()
        {
            var configure = this.viewModel.ConfigureCommand;
            // When CanExecute refuses, Configure does nothing and reports nothing to the host.
            if (configure.CanExecute(null))
            {
                configure.Execute(null);
            }
        }

        public void Initialize()
        {
            this.viewModel.Initialize();
        }

        public void LoadFeature()
        {
            // The view's bindings resolve against the view model only once the data context is set
            // here, not in the constructor.
            this.DataContext = this.viewModel;
        }

        public void UnConfigure()
        {
            // Reserved by the installer framework.
        }

        private void OnPreviousPageClick(object sender, RoutedEventArgs e)
        {
            // The index is clamped at 0, so Back on page 0 sets 0 again.
            this.viewModel.SelectedPageIndex = Math.Max(this.viewModel.SelectedPageIndex - 1, 0);
        }

        private void OnNextPageClick(object sender, RoutedEventArgs e)
        {
            // The index is clamped at the last page: with 4 pages, Next on page 3 sets Min(4, 3) =
            // 3.
            this.viewModel.SelectedPageIndex = Math.Min(this.viewModel.SelectedPageIndex + 1, this.viewModel.PageCount - 1);
        }

        private void OnSecuritySettingsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Picking another security setting makes the view model load that setting's values.
            this.viewModel.LoadSelectedSettings();
        }

        // A PasswordBox's SecurePassword can't be bound, so each one hands it on here.
        private void OnUserPasswordChanged(object sender, RoutedEventArgs e)
        {
            this.viewModel.UserPassword = ((PasswordBox)sender).SecurePassword;
        }

        private void OnUserPasswordConfirmChanged(object sender, RoutedEventArgs e)
        {
            this.viewModel.UserPasswordConfirm = ((PasswordBox)sender).SecurePassword;
        }

        private void OnClientCertificateFilePasswordChanged(object sender, RoutedEventArgs e)
        {
            this.viewModel.ClientCertificateFilePassword = ((PasswordBox)sender).SecurePassword;
        }

        private void OnServerCertificateFilePasswordChanged(object sender, RoutedEventArgs e)
        {
            this.viewModel.ServerCertificateFilePassword = ((PasswordBox)sender).SecurePassword;
        }
    }
}

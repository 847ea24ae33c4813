using System;
using IWWPluginInterfaces;
using JaldeMex.Asb.Deployment.Configurator.Common;

namespace JaldeMex.Driver.Configurator.OpcuaClientDriverConfig
{
    /// <summary>
    /// The installer feature that the installer host loads: it runs the OPC UA client driver
    /// configurator and reports to the host through the feature logger.
    /// </summary>
    public class OpcuaClientDriverConfigFeature : IWWFeature
    {
        private const string FeatureName = "OPC UA Client Driver";

        private readonly WWFeatureLogger logger;
        private readonly OpcuaClientDriverConfigViewModel viewModel;
        private IWWFeatureHost host;

        public OpcuaClientDriverConfigFeature()
        {
            this.logger = new WWFeatureLogger(Constants.TorlerenScadaProductName, FeatureName);
            this.viewModel = new OpcuaClientDriverConfigViewModel(this.logger);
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
                this.logger.Host = value;
                this.viewModel.Host = value;
            }
        }

        public string GetAttribute(string attributename)
        {
            AttributeNameEnum attribute;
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
            // The configurator's view is not part of this build, so there is nothing to load.
        }

        public void UnConfigure()
        {
            // Reserved by the installer framework.
        }
    }
}

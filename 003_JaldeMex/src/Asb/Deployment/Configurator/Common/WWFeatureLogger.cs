namespace JaldeMex.Asb.Deployment.Configurator.Common
{
    using System;
    using System.Globalization;
    using IWWPluginInterfaces;

    /// <summary>
    /// Hands each log line to the installer host as the XML message that CreateMessage builds.
    /// </summary>
    public class WWFeatureLogger : IWWFeatureLogger
    {
        public WWFeatureLogger(string productName, string featureName)
        {
            this.ProductName = productName;
            this.FeatureName = featureName;
        }

        public string ProductName { get; set; }

        public string FeatureName { get; set; }

        /// <summary>
        /// Gets or sets the installer host; lines written before it is set are dropped.
        /// </summary>
        public IWWFeatureHost Host { get; set; }

        public void WriteLine(string longMessage, string shortMessage, string action, string messageType)
        {
            if (this.Host == null)
            {
                return;
            }

            var message = new CreateMessage(this.ProductName, this.FeatureName).CreateXmlMessage(
                Environment.UserName,
                longMessage,
                DateTime.Now.ToString(CultureInfo.InvariantCulture),
                shortMessage,
                action,
                messageType);
            this.Host.GetHostInfo(message, null, null);
        }
    }
}

using System;

namespace JaldeMex.Asb.Deployment.Configurator.Common
{
    /// <summary>
    /// Interface which should be implemented by the help viewer part of driver configurator.
    /// </summary>
    public interface IHelpViewer
    {
        /// <summary>
        /// Show the help for the topic specified.
        /// </summary>
        /// <param name="topicKey">Uri to the topic in the help file.</param>
        void ShowHelp(string topicKey);
    }
}

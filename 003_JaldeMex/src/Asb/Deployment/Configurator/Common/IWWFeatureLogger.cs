namespace JaldeMex.Asb.Deployment.Configurator.Common
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Provides definition for WWFeature interface
    /// </summary>
    public interface IWWFeatureLogger
    {
        /// <summary>
        /// Gets or sets the product name.
        /// Product name cannot contain these symbols: ( ) - ? \ /.
        /// </summary>
        /// <value>
        /// The name of the product.
        /// </value>
        string ProductName { get; set; }

        /// <summary>
        /// Gets or sets the name of the feature.
        /// </summary>
        /// <value>
        /// The name of the feature.
        /// </value>
        string FeatureName { get; set; }

        /// <summary>
        /// Writes a line of diagnostic information.
        /// </summary>
        /// <param name="longMessage">The long message.</param>
        /// <param name="shortMessage">The short message.</param>
        /// <param name="action">The action.</param>
        /// <param name="messageType">Type of the message.</param>
        void WriteLine(string longMessage, string shortMessage, string action, string messageType);
    }

    /// <summary>
    /// Defines available statuses that could be implemented by TAST feature.
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1602:EnumerationItemsMustBeDocumented", Justification = "It is not necessary to document self-explanatory enumeration values")]
    public enum StatusEnum
    {
        /// <summary>
        /// Being first, this member has the value 0, so an uninitialised field or
        /// default(StatusEnum) reads as NotConfigured rather than as a result.
        /// </summary>
        NotConfigured,
        /// <summary>
        /// Members take implicit values 0 to 3 in declaration order, so inserting or reordering
        /// members changes the number behind every later status wherever statuses are stored or
        /// compared as integers.
        /// </summary>
        Configured,
        Error,
        Warning
    }
}

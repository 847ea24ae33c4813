namespace JaldeMex.Asb.Deployment.Configurator.Common
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Defines the pointer values for the ProductSubkeys enumeration.
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1602:EnumerationItemsMustBeDocumented", Justification = "It is not necessary to document self-explanatory enumeration values")]
    public enum AttributeNameEnum
    {
        /// <summary>
        /// The attribute name for status of the feature
        /// </summary>
        Status,
        /// <summary>
        /// The attribute name for feature name
        /// </summary>
        FeatureName,
        /// <summary>
        /// The attribute name for product name, which is the product part of SubKey
        /// </summary>
        ProductName,
        /// <summary>
        /// The attribute name for version name, which is the VersionString part of SubKey
        /// </summary>
        VersionString
    }
}

namespace JaldeMex.Asb.Deployment.Configurator.Common
{
    using System;
    using System.Linq.Expressions;

    /// <summary>
    /// Helpers for property names in view models.
    /// </summary>
    public static class PropertySupport
    {
        /// <summary>
        /// Tells whether the name is the name of the property that the expression reads.
        /// </summary>
        public static bool MatchPropertyName<T>(string propertyName, Expression<Func<T>> propertyExpression)
        {
            var member = propertyExpression.Body as MemberExpression;
            return member != null && member.Member.Name == propertyName;
        }
    }
}

using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ElleLix.DataStore.Consumer.V3
{
    /// <summary>
    /// Represents the result of a call to GetSecretNames.
    /// </summary>
    public sealed class GetNamesResult : StorageResult
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref = "GetNamesResult" /> class.
        /// </summary>
        /// <param name = "resultCode">The result.</param>
        /// <param name = "errorMessage">The error message.</param>
        /// <param name="availableNames">The available names in the given namespace.</param>
        internal GetNamesResult(ResultCode resultCode, string errorMessage, IEnumerable<string> availableNames)
            : base(resultCode, errorMessage)
        {
            // A null name list becomes an empty read-only collection, so callers never see null.
            this.AvailableNames = availableNames == null
                                      ? new ReadOnlyCollection<string>(new List<string>())
                                      : availableNames.ToReadOnlyCollection();
        }

        /// <summary>
        /// Gets the available names.
        /// </summary>
        /// <value>
        /// The available names.
        /// </value>
        public ReadOnlyCollection<string> AvailableNames { get; private set; }
    }
}

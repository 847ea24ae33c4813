using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace ElleLix.DataStore.Consumer.V3
{
    /// <summary>
    /// Represents the result of a call to GetProcessDetail.
    /// </summary>
    public class GetProcessDetailResult : StorageResult
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref = "GetProcessDetailResult" /> class.
        /// </summary>
        /// <param name = "resultCode">The result.</param>
        /// <param name = "errorMessage">The error message.</param>
        /// <param name="details">The details of the named process; null if error occured.</param>
        public GetProcessDetailResult(ResultCode resultCode, string errorMessage, IEnumerable<string> details)
            : base(resultCode, errorMessage)
        {
            // The details are copied into a new list, so later changes to the source do not show
            // here; null becomes empty.
            this.ProcessDetails = new ReadOnlyCollection<string>(
                details == null
                    ? new List<string>()
                    : details.ToList());
        }

        /// <summary>
        /// Gets the process details in the form of "name|pid|file".
        /// </summary>
        /// <value>
        /// The process details.
        /// </value>
        public ReadOnlyCollection<string> ProcessDetails { get; private set; }
    }
}

namespace Brimerel.Xcalibur.Common.Models.Workflow
{
    using System.Collections.Generic;

    /// <summary>
    /// The data of the Generic workflow.
    /// </summary>
    public class GenericContext : WorkflowContextBase
    {
        /// <summary>
        /// Gets or sets the index of the item to process next.
        /// </summary>
        public int CurrentIndex { get; set; }

        /// <summary>
        /// Gets or sets the items to process.
        /// </summary>
        public IList<object> Items { get; set; }
    }
}

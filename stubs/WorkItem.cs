// Stand-in: an item of the Generic workflow, as the service hands it in; plain data.
namespace Stubs
{
    using Brimerel.Xcalibur.Common.Models.Action;

    /// <summary>
    /// An item of the Generic workflow that names its action.
    /// </summary>
    public class WorkItem : IActionable
    {
        /// <summary>
        /// Gets or sets the item's name.
        /// </summary>
        public string Name { get; set; }

        /// <inheritdoc />
        public string ActionName { get; set; }

        /// <inheritdoc />
        public override string ToString() => $"WorkItem {this.Name}";
    }
}

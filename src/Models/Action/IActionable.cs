namespace Brimerel.Xcalibur.Common.Models.Action
{
    /// <summary>
    /// An item that names the action to run on it.
    /// </summary>
    public interface IActionable
    {
        /// <summary>
        /// Gets the name of the action to run on this item.
        /// </summary>
        string ActionName { get; }
    }
}

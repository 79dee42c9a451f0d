namespace Brimerel.Xcalibur.Service.Contracts.Action
{
    using Autofac.Features.OwnedInstances;

    using Brimerel.Xcalibur.Common.Models.Action;

    /// <summary>
    /// Builds actions by name.
    /// </summary>
    public interface IActionFactory
    {
        /// <summary>
        /// Builds the action with the given name.
        /// </summary>
        /// <param name="name">The action's name.</param>
        /// <returns>The action, owned by the caller; null where no action has that name.</returns>
        Owned<ActionBase> GetAction(string name);
    }
}

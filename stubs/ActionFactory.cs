// Stand-in: the service's action factory, resolving the actions registered in Autofac by name.
namespace Stubs
{
    using Autofac;
    using Autofac.Features.OwnedInstances;

    using Brimerel.Xcalibur.Common.Models.Action;
    using Brimerel.Xcalibur.Service.Contracts.Action;

    /// <summary>
    /// Builds the action registered under a name, owned by the caller.
    /// </summary>
    public class ActionFactory : IActionFactory
    {
        /// <summary>
        ///     The scope the actions are resolved from.
        /// </summary>
        private readonly ILifetimeScope _scope;

        /// <summary>
        ///     Initializes a new instance of the <see cref="ActionFactory" /> class.
        /// </summary>
        /// <param name="scope">The <see cref="ILifetimeScope" /> interface.</param>
        public ActionFactory(ILifetimeScope scope)
        {
            this._scope = scope;
        }

        /// <inheritdoc />
        public Owned<ActionBase> GetAction(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            return this._scope.ResolveOptionalNamed<Owned<ActionBase>>(name);
        }
    }
}

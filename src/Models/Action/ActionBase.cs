namespace Brimerel.Xcalibur.Common.Models.Action
{
    using System;

    using Brimerel.Xcalibur.Common.Models.Workflow;

    using Microsoft.Extensions.Logging;

    /// <summary>
    /// Base of the actions that the workflow steps run, reporting failures through Error.
    /// </summary>
    public abstract class ActionBase
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="ActionBase" /> class.
        /// </summary>
        /// <param name="loggerFactory">The <see cref="ILoggerFactory" /> interface.</param>
        /// <param name="name">The name of the action, and of its logger.</param>
        protected ActionBase(ILoggerFactory loggerFactory, string name)
        {
            this.Logger = loggerFactory.CreateLogger(name);
        }

        /// <summary>
        /// Raised when the action fails.
        /// </summary>
        public event EventHandler<ActionErrorEventArgs> Error;

        /// <summary>
        /// Gets or sets the tag that says which phase the action runs in.
        /// </summary>
        public string Tag { get; set; }

        /// <summary>
        /// Gets the logger made under the action's name.
        /// </summary>
        protected ILogger Logger { get; }

        /// <summary>
        /// Runs the action. A failure raises Error; a stop through the trigger ends it quietly.
        /// </summary>
        /// <param name="actionTarget">The object the action works on.</param>
        /// <param name="context">The workflow data.</param>
        /// <param name="cancellationTrigger">The cancellation trigger.</param>
        public void Run(object actionTarget, WorkflowContextBase context, CancellationTrigger cancellationTrigger = null)
        {
            try
            {
                this.Execute(actionTarget, context, cancellationTrigger);
            }
            catch (OperationCanceledException) when (cancellationTrigger != null &&
                cancellationTrigger.Token.IsCancellationRequested && !cancellationTrigger.IsUserError)
            {
                this.Logger.LogInformation("Action stopped");
            }
            catch (Exception exception)
            {
                this.Error?.Invoke(this, new ActionErrorEventArgs { Message = exception.Message, Exception = exception });
            }
        }

        /// <summary>
        /// The work of the action.
        /// </summary>
        /// <param name="actionTarget">The object the action works on.</param>
        /// <param name="context">The workflow data.</param>
        /// <param name="cancellationTrigger">The cancellation trigger.</param>
        protected abstract void Execute(object actionTarget, WorkflowContextBase context, CancellationTrigger cancellationTrigger = null);
    }
}

/*
 * Base for workflow steps that run actions. It holds the action factory that subclasses use to
 * build actions, on top of the logger and the terminated-flag check that StepBase.Run applies.
 */
using Brimerel.Xcalibur.Common.Models.Action;
using Brimerel.Xcalibur.Common.Models.Experiment;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Action;
using Brimerel.Xcalibur.Service.Contracts.Workflow;
using Autofac.Features.OwnedInstances;
using WorkflowCore.Interface;
using WorkflowCore.Models;


namespace Brimerel.Xcalibur.Service.Workflow
{
    public abstract class ActionStepBase : StepBase
    {
        protected IActionFactory Factory { get; }
        /// <summary>
        /// Set to true by InjectionActionStepBase.ActionError; PreAcquisition reads it to skip
        /// starting acquisition.
        /// </summary>
        protected bool HasError { get; set; }

        public ActionStepBase(IActionFactory factory, IGlobalLogger logger) : base(logger)
        {
            Factory = factory;
        }
    }
}

// Stand-in: the service that loads the workflows, registers them and their steps, and starts them.
namespace Stubs
{
    using System;
    using System.Collections.Generic;
    using System.Threading;

    using Autofac;
    using Autofac.Extensions.DependencyInjection;

    using Brimerel.Xcalibur.Common.Models.Action;
    using Brimerel.Xcalibur.Common.Models.Workflow;
    using Brimerel.Xcalibur.Service.Contracts;
    using Brimerel.Xcalibur.Service.Contracts.Acquisition;
    using Brimerel.Xcalibur.Service.Contracts.Action;
    using Brimerel.Xcalibur.Service.Contracts.Workflow;
    using Brimerel.Xcalibur.Service.Workflow;
    using Brimerel.Xcalibur.Service.Workflow.Common;
    using Brimerel.Xcalibur.Service.Workflow.Generic;
    using Brimerel.Xcalibur.Service.Workflow.Generic.Actions;
    using Brimerel.Xcalibur.Service.Workflow.Standard;

    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Logging;

    using WorkflowCore.Interface;
    using WorkflowCore.Models.LifeCycleEvents;

    /// <summary>
    /// The service's wiring for the run of one experiment: WorkflowCore in an Autofac container
    /// with every step of the library, the actions by name and the stand-ins of the service.
    /// </summary>
    public class WorkflowService : IDisposable
    {
        /// <summary>Guards the ended instances.</summary>
        private readonly object _lock = new object();

        /// <summary>The ids of the workflow instances that ended.</summary>
        private readonly HashSet<string> _ended = new HashSet<string>();

        /// <summary>The container.</summary>
        private readonly IContainer _container;

        /// <summary>WorkflowCore's host.</summary>
        private readonly IWorkflowHost _host;

        /// <summary>
        ///     Initializes a new instance of the <see cref="WorkflowService" /> class and starts WorkflowCore.
        /// </summary>
        /// <param name="experiment">The experiment that runs.</param>
        /// <param name="register">Registers more components, such as actions by name.</param>
        public WorkflowService(Experiment experiment, Action<ContainerBuilder> register = null)
        {
            var services = new ServiceCollection();
            services.AddLogging(logging => logging.AddConsole().SetMinimumLevel(LogLevel.Information).AddFilter("WorkflowCore", LogLevel.Warning));
            services.AddWorkflow();

            var builder = new ContainerBuilder();
            builder.Populate(services);
            builder.RegisterAssemblyTypes(typeof(StepBase).Assembly).AssignableTo<IStepBody>().AsSelf();
            builder.RegisterType<Action1>().Named<ActionBase>("Action1");
            builder.RegisterType<Action2>().Named<ActionBase>("Action2");
            builder.RegisterInstance(new RunController(experiment)).AsSelf();
            builder.RegisterType<RunHost>().AsSelf().As<IWorkflowRunHost>().SingleInstance();
            builder.RegisterType<AcquisitionController>().As<IAcquisitionController>().SingleInstance();
            builder.RegisterType<GlobalLogger>().As<IGlobalLogger>().SingleInstance();
            builder.RegisterType<ActionFactory>().As<IActionFactory>().SingleInstance();
            register?.Invoke(builder);
            this._container = builder.Build();

            this._host = this._container.Resolve<IWorkflowHost>();
            this._host.RegisterWorkflow<CommonWorkflow, CommonContext>();
            this._host.RegisterWorkflow<StandardWorkflow, StandardContext>();
            this._host.RegisterWorkflow<GenericWorkflow, GenericContext>();
            this._host.OnLifeCycleEvent += this.HostLifeCycleEvent;
            this._host.Start();
        }

        /// <summary>
        /// Gets the run controller.
        /// </summary>
        public RunController Controller => this._container.Resolve<RunController>();

        /// <summary>
        /// Gets the run host.
        /// </summary>
        public RunHost RunHost => this._container.Resolve<RunHost>();

        /// <summary>
        /// Gets WorkflowCore's host, to register more workflows.
        /// </summary>
        public IWorkflowHost Host => this._host;

        /// <summary>
        /// Starts a workflow with its data and waits for that instance to end.
        /// </summary>
        /// <typeparam name="TData">The type of the workflow's data.</typeparam>
        /// <param name="workflowId">The workflow's id, such as "CommonWorkflow".</param>
        /// <param name="data">The workflow's data.</param>
        /// <param name="timeout">How long to wait at most.</param>
        /// <returns>The id of the workflow instance.</returns>
        public string Run<TData>(string workflowId, TData data, TimeSpan timeout)
            where TData : class, new()
        {
            var id = this.Start(workflowId, data);
            this.WaitForEnd(id, timeout);
            return id;
        }

        /// <summary>
        /// Starts a workflow with its data.
        /// </summary>
        /// <typeparam name="TData">The type of the workflow's data.</typeparam>
        /// <param name="workflowId">The workflow's id.</param>
        /// <param name="data">The workflow's data.</param>
        /// <returns>The id of the workflow instance.</returns>
        public string Start<TData>(string workflowId, TData data)
            where TData : class, new()
        {
            return this._host.StartWorkflow(workflowId, data).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Waits for a workflow instance to end.
        /// </summary>
        /// <param name="id">The id of the workflow instance.</param>
        /// <param name="timeout">How long to wait at most.</param>
        public void WaitForEnd(string id, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            lock (this._lock)
            {
                while (!this._ended.Contains(id))
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                    {
                        throw new TimeoutException($"Workflow {id} did not end within {timeout}.");
                    }

                    Monitor.Wait(this._lock, left);
                }
            }
        }

        /// <summary>
        /// Stops WorkflowCore and disposes the container.
        /// </summary>
        public void Dispose()
        {
            this._host.Stop();
            this._container.Dispose();
        }

        /// <summary>
        /// Notes the workflow instances that end.
        /// </summary>
        /// <param name="lifeCycleEvent">The event.</param>
        private void HostLifeCycleEvent(LifeCycleEvent lifeCycleEvent)
        {
            if (lifeCycleEvent is WorkflowCompleted || lifeCycleEvent is WorkflowTerminated)
            {
                lock (this._lock)
                {
                    this._ended.Add(lifeCycleEvent.WorkflowInstanceId);
                    Monitor.PulseAll(this._lock);
                }
            }
        }
    }
}

namespace Example
{
    using System;
    using System.Collections.Generic;

    using Brimerel.Xcalibur.Common.Models.Experiment;
    using Brimerel.Xcalibur.Common.Models.Workflow;

    using Stubs;

    /// <summary>
    /// Does the service's part: runs the Common, Standard and Generic workflows on the stand-ins.
    /// </summary>
    public static class Program
    {
        /// <summary>How long a run may take.</summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromMinutes(2);

        /// <summary>
        /// Runs the three workflows, one after the other.
        /// </summary>
        public static void Main()
        {
            var common = NewExperiment("Common", 3);
            Run(common, "CommonWorkflow", new CommonContext { InjectionCount = 3, HasStartupMethod = true, HasShutdownMethod = true });

            var standard = NewExperiment("Standard", 2);
            Run(standard, "StandardWorkflow", new StandardContext { InjectionCount = 2 });

            var items = new List<object>
            {
                new WorkItem { Name = "first", ActionName = "Action1" },
                new WorkItem { Name = "second", ActionName = "Action2" },
                "a plain string",
            };
            Run(NewExperiment("Generic", 0), "GenericWorkflow", new GenericContext { Items = items });
        }

        /// <summary>
        /// Makes an experiment whose injections run Action1 and Action2.
        /// </summary>
        /// <param name="name">The experiment's name.</param>
        /// <param name="count">The number of injections.</param>
        /// <returns>The experiment.</returns>
        private static Experiment NewExperiment(string name, int count)
        {
            var experiment = new Experiment { ExperimentName = name };
            for (var i = 1; i <= count; i++)
            {
                experiment.Injections.Add(new Injection
                {
                    Id = $"{name}-{i}",
                    PreAction = "Action1",
                    Action = "Action2",
                    PostAction = "Action1",
                    RawFileNameWithoutExtension = $"{name}_sample{i}",
                    Type = "Unknown",
                });
            }

            return experiment;
        }

        /// <summary>
        /// Runs one workflow to its end and prints the controller's lines and the exit.
        /// </summary>
        /// <typeparam name="TData">The type of the workflow's data.</typeparam>
        /// <param name="experiment">The experiment.</param>
        /// <param name="workflowId">The workflow's id.</param>
        /// <param name="data">The workflow's data.</param>
        private static void Run<TData>(Experiment experiment, string workflowId, TData data)
            where TData : class, new()
        {
            Console.WriteLine($"== {workflowId} ==");
            using var service = new WorkflowService(experiment);
            var id = service.Run(workflowId, data, Timeout);
            Console.WriteLine($"-- {workflowId}: the controller's lines --");
            foreach (var line in service.Controller.Lines)
            {
                Console.WriteLine(line);
            }

            Console.WriteLine($"-- {workflowId} {id} exited: {service.RunHost.ExitedWorkflowId ?? "(no exit)"}");
        }
    }
}

using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Brimerel.Xcalibur.Service.Workflow.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Stubs;

    /// <summary>
    /// What the run tests share: the experiment they run and the reading of the controller's lines.
    /// </summary>
    internal static class Runs
    {
        /// <summary>How long a run or a wait may take before the test fails.</summary>
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Makes an experiment whose injections run the named actions.
        /// </summary>
        public static Experiment NewExperiment(int count, string preAction = "Action1", string action = "Action2")
        {
            var experiment = new Experiment { ExperimentName = "Test" };
            for (var i = 0; i < count; i++)
            {
                experiment.Injections.Add(new Injection
                {
                    Id = $"I{i}",
                    PreAction = preAction,
                    Action = action,
                    PostAction = "Action1",
                    RawFileNameWithoutExtension = $"Sample{i}",
                });
            }

            return experiment;
        }

        /// <summary>
        /// The statuses that the controller gave one injection, in order.
        /// </summary>
        public static IEnumerable<string> StatusesOf(RunController controller, int injection)
        {
            var prefix = $"Injection {injection}: ";
            return controller.Lines.Where(line => line.StartsWith(prefix)).Select(line => line.Substring(prefix.Length));
        }
    }
}

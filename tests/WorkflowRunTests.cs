/*
 * End-to-end xUnit tests build a WorkflowService over an experiment and run a named workflow with
 * its context and the shared Runs.Timeout. The common and standard tests then check the
 * controller's recorded lines, the status sequence of each injection, and that the run host
 * reports the returned id as exited. The generic test instead captures console output and checks
 * what was printed for each item.
 */
namespace Brimerel.Xcalibur.Service.Workflow.Tests
{
    using System;
    using System.IO;
    using System.Linq;

    using Brimerel.Xcalibur.Common.Models.Workflow;

    using Stubs;

    using Xunit;

    /// <summary>
    /// The three workflows run end to end through the service's wiring.
    /// </summary>
    public class WorkflowRunTests
    {
        [Fact]
        public void CommonRunsStartupInjectionsAndShutdownThenExits()
        {
            using var service = new WorkflowService(Runs.NewExperiment(3));
            var id = service.Run("CommonWorkflow", new CommonContext { InjectionCount = 3, HasStartupMethod = true, HasShutdownMethod = true }, Runs.Timeout);

            var method = new[]
            {
                "Acquisition queue resumed", "Notification: RunInstrumentMethodStart",
                "Acquisition queue paused", "Notification: RunInstrumentMethodComplete",
            };
            var lines = service.Controller.Lines;
            // The startup method's four lines open the log and the same four from the shutdown
            // method close it, so the injections lie between them. Index 4 is injection 0 being
            // queued, and Count - 5, just before the shutdown block, is injection 2, the last of
            // three, completing.
            Assert.Equal(method, lines.Take(4));
            Assert.Equal(method, lines.Skip(lines.Count - 4));
            Assert.Equal("Injection 0: Queued", lines[4]);
            Assert.Equal("Injection 2: Complete", lines[lines.Count - 5]);
            for (var i = 0; i < 3; i++)
            {
                Assert.Equal(new[] { "Queued", "PreAcquiring", "PostAcquiring", "Complete" }, Runs.StatusesOf(service.Controller, i));
            }

            // The id returned by Run must match the workflow that the run host recorded as exited.
            Assert.Equal(id, service.RunHost.ExitedWorkflowId);
        }

        [Fact]
        public void StandardRunsEachInjectionAndPausesOnlyAtTheLast()
        {
            using var service = new WorkflowService(Runs.NewExperiment(2));
            var id = service.Run("StandardWorkflow", new StandardContext { InjectionCount = 2 }, Runs.Timeout);

            for (var i = 0; i < 2; i++)
            {
                Assert.Equal(new[] { "Running", "PreAcquiring", "Acquiring", "Complete" }, Runs.StatusesOf(service.Controller, i));
            }

            var lines = service.Controller.Lines.ToList();
            Assert.Single(lines, "Pause");
            // With two injections, index 1 is the last, so the single pause must follow that
            // injection's PreAcquiring line.
            Assert.True(lines.IndexOf("Pause") > lines.IndexOf("Injection 1: PreAcquiring"));
            Assert.Equal(id, service.RunHost.ExitedWorkflowId);
        }

        [Fact]
        public void GenericRunsEachItemsActionAndPassesOverPlainItems()
        {
            var output = new StringWriter();
            var console = Console.Out;
            // Console writes go into a StringWriter wrapped by TextWriter.Synchronized, so writes
            // from any thread pass through one lock.
            Console.SetOut(TextWriter.Synchronized(output));
            try
            {
                using var service = new WorkflowService(new Experiment());
                var items = new object[]
                {
                    new WorkItem { Name = "a", ActionName = "Action1" },
                    new WorkItem { Name = "b", ActionName = "Action2" },
                    "plain",
                };
                // The string item is not a WorkItem, so the test expects it to be reported as
                // processed with no action.
                service.Run("GenericWorkflow", new GenericContext { Items = items.ToList() }, Runs.Timeout);
            }
            finally
            {
                // Restoring in finally keeps console output from staying redirected when the run
                // throws. The using declaration disposes the service at the end of the try block,
                // so anything it prints on disposal is still captured.
                Console.SetOut(console);
            }

            var printed = output.ToString();
            Assert.Contains("Item = WorkItem a, ActionName = Action1", printed);
            Assert.Contains("Item = WorkItem b, ActionName = Action2", printed);
            Assert.Contains("Processed plain, no acion", printed);
        }
    }
}

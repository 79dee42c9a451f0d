/*
 * Drives the Common workflow through WorkflowService and the RunController's commands, and checks
 * the statuses, controller lines and exits that stops, resumes, failing actions, user-error delays
 * and overlap errors leave. Tests add named actions such as Waiting, Throwing or Overlap through
 * the service's register callback, so an injection's action names pick them.
 * StartAcquiringUntilStopped and WithWaitingAction set up an injection held in its acquisition.
 * Tests then either wait for a controller line or call WaitForEnd with the instance id that Start
 * returned.
 */
namespace Brimerel.Xcalibur.Service.Workflow.Tests
{
    using System;
    using System.Linq;

    using Autofac;

    using Brimerel.Xcalibur.Common.Models;
    using Brimerel.Xcalibur.Common.Models.Action;
    using Brimerel.Xcalibur.Common.Models.Experiment.Events;
    using Brimerel.Xcalibur.Common.Models.Workflow;
    using Brimerel.Xcalibur.Service.Contracts.Workflow;
    using Brimerel.Xcalibur.Service.Workflow.Common.Steps;
    using Brimerel.Xcalibur.Service.Workflow.Common.Tools;

    using Stubs;

    using WorkflowCore.Interface;
    using WorkflowCore.Models;

    using Xunit;

    /// <summary>
    /// Stop, resume, stop-workflow, action errors, user errors and overlap errors, through the
    /// service's wiring and the run controller's commands.
    /// </summary>
    public class StopAndErrorTests
    {
        [Fact]
        public void StoppedInjectionWaitsForResumeThenRunsAgainRenamed()
        {
            var experiment = Runs.NewExperiment(2);
            // Injection 0's Action becomes Waiting, so this returns with injection 0 held in
            // DoAcquisitionPrep and id set to the running instance.
            using var service = StartAcquiringUntilStopped(experiment, new CommonContext { InjectionCount = 2, ActionOnError = ErrorActionTypes.Stop }, out var id);
            var controller = service.Controller;

            // With ActionOnError Stop, stopping the injection is expected to leave the run Stopped
            // and injection 0 Cancelled without ending the instance.
            controller.StopInjection();
            Assert.True(controller.WaitForLine("CompleteStopped", Runs.Timeout));
            Assert.Equal(WorkflowRunStatus.Stopped, controller.Status);
            Assert.Equal(InjectionStatus.Cancelled, experiment.Injections[0].Status);

            ((Injection)experiment.Injections[0]).Action = "Action2";
            // Injection 0's Action was switched from Waiting to Action2 just before this, so the
            // resumed pass finishes instead of blocking again.
            controller.Resume();
            service.WaitForEnd(id, Runs.Timeout);

            Assert.Equal(
                new[] { "Queued", "PreAcquiring", "Cancelled", "Queued", "PreAcquiring", "PostAcquiring", "Complete" },
                Runs.StatusesOf(controller, 0));
            // The rerun's raw file name carries the suffix _1, so Sample0 from the first pass
            // becomes Sample0_1.
            Assert.Contains("DoAcquisitionPrep: injection 0, raw file Sample0_1", controller.Lines);
            Assert.All(controller.Experiment.Injections, injection => Assert.Equal(InjectionStatus.Complete, injection.Status));
        }

        [Fact]
        public void StopWithErrorAndBreakTerminatesTheRun()
        {
            using var service = StartAcquiringUntilStopped(Runs.NewExperiment(3), new CommonContext { InjectionCount = 3, ActionOnError = ErrorActionTypes.Break }, out var id);
            var controller = service.Controller;

            // An error source of Acquiring with ActionOnError Break turns the stop into an error:
            // injection 0 ends in Error, the two unstarted injections are Terminated and the run
            // host records this instance's exit.
            controller.StopInjection(new InjectionErrorEventArgs { ErrorSource = WorkflowTiming.Acquiring });
            service.WaitForEnd(id, Runs.Timeout);

            var statuses = controller.Experiment.Injections.Select(injection => injection.Status);
            Assert.Equal(new[] { InjectionStatus.Error, InjectionStatus.Terminated, InjectionStatus.Terminated }, statuses);
            Assert.Contains("Terminate: Terminated", controller.Lines);
            Assert.Equal(id, service.RunHost.ExitedWorkflowId);
        }

        [Fact]
        public void FailingPreActionReportsItsFirstLineAndSkipsTheAcquisition()
        {
            using var service = new WorkflowService(
                Runs.NewExperiment(1, preAction: "Throwing"),
                builder => builder.RegisterType<ThrowingAction>().Named<ActionBase>("Throwing"));
            // Run blocks until the instance ends; Throwing as pre-action is expected to end
            // injection 0 in Error before any StartAcquisition line.
            service.Run("CommonWorkflow", new CommonContext { InjectionCount = 1, ActionOnError = ErrorActionTypes.Break }, Runs.Timeout);

            // The expected line holds the action's message with each \n replaced by
            // Environment.NewLine, so the match holds on any platform's line ending.
            var message = ThrowingAction.Message.Replace("\n", Environment.NewLine);
            Assert.Contains($"Error: I0 | PreAcquiring | Pump fault | {message}", service.Controller.Lines);
            Assert.Equal(new[] { "Queued", "PreAcquiring", "Error" }, Runs.StatusesOf(service.Controller, 0));
            Assert.DoesNotContain(service.Controller.Lines, line => line.StartsWith("StartAcquisition"));
        }

        [Fact]
        public void PreActionThatCannotBeBuiltLeavesNoStepListeningInTheNextRun()
        {
            var experiment = Runs.NewExperiment(1, preAction: "Unbuildable");
            using var service = new WorkflowService(experiment, builder =>
            {
                // Resolving Unbuildable throws, so building the pre-action fails in the first run.
                builder.Register<ActionBase>(context => throw new InvalidOperationException("Pump not connected")).Named<ActionBase>("Unbuildable");
                builder.RegisterType<ThrowingAction>().Named<ActionBase>("Throwing");
            });
            service.Run("CommonWorkflow", new CommonContext { InjectionCount = 1, ActionOnError = ErrorActionTypes.Break }, Runs.Timeout);

            ((Injection)experiment.Injections[0]).PreAction = "Throwing";
            // The second run uses Throwing as pre-action; any status line added by a step still
            // subscribed from the first run would break the expected sequence below.
            service.Run("CommonWorkflow", new CommonContext { InjectionCount = 1, ActionOnError = ErrorActionTypes.Break }, Runs.Timeout);

            // The first run leaves only Queued and PreAcquiring for injection 0; the single Error
            // belongs to the second run.
            Assert.Equal(new[] { "Queued", "PreAcquiring", "Queued", "PreAcquiring", "Error" }, Runs.StatusesOf(service.Controller, 0));
        }

        [Fact]
        public void PreAcquisitionUserErrorIsReportedAfterItsDelay()
        {
            using var service = WithWaitingAction(Runs.NewExperiment(1, preAction: "Waiting"));
            // The Waiting pre-action does not finish by itself, so the
            // PreAcquisitionUserErrorDelay of 100 is what ends it: one error line, with no line
            // break, and no acquisition.
            var data = new CommonContext { InjectionCount = 1, PreAcquisitionUserErrorDelay = 100, ActionOnError = ErrorActionTypes.Break };
            service.Run("CommonWorkflow", data, Runs.Timeout);

            var error = Assert.Single(service.Controller.Lines, line => line.StartsWith("Error: "));
            Assert.StartsWith("Error: I0 | PreAcquiring | PreAcquiring error | ", error);
            Assert.DoesNotContain(Environment.NewLine, error);
            Assert.Equal(InjectionStatus.Error, service.Controller.Experiment.Injections[0].Status);
            Assert.DoesNotContain(service.Controller.Lines, line => line.StartsWith("StartAcquisition"));
        }

        [Fact]
        public void PostAcquisitionUserErrorEndsTheInjectionInErrorAndBreaksTheRun()
        {
            var experiment = Runs.NewExperiment(2);
            ((Injection)experiment.Injections[0]).PostAction = "Waiting";
            using var service = WithWaitingAction(experiment);
            // Only injection 0's post-action waits; the PostAcquisitionUserErrorDelay of 150 ends
            // it in Error, and Break leaves injection 1 Terminated without running it.
            var data = new CommonContext { InjectionCount = 2, PostAcquisitionUserErrorDelay = 150, ActionOnError = ErrorActionTypes.Break };
            var id = service.Run("CommonWorkflow", data, Runs.Timeout);

            var error = Assert.Single(service.Controller.Lines, line => line.StartsWith("Error: "));
            Assert.StartsWith("Error: I0 | PostAcquiring | PostAcquiring error | ", error);
            var statuses = experiment.Injections.Select(injection => injection.Status);
            Assert.Equal(new[] { InjectionStatus.Error, InjectionStatus.Terminated }, statuses);
            Assert.Equal(id, service.RunHost.ExitedWorkflowId);
        }

        [Fact]
        public void StopWorkflowDuringThePreActionStartsNoAcquisition()
        {
            var experiment = Runs.NewExperiment(2, preAction: "Waiting");
            using var service = WithWaitingAction(experiment);
            var controller = service.Controller;
            // Start returns at once; the wait below holds until injection 0's Waiting pre-action
            // is running.
            var id = service.Start("CommonWorkflow", new CommonContext { InjectionCount = 2 });
            Assert.True(controller.WaitForLine("Injection 0: PreAcquiring", Runs.Timeout));

            // StopWorkflow during the pre-action is expected to abort injection 0, log Complete
            // and exit the instance without any acquisition.
            controller.StopWorkflow();
            service.WaitForEnd(id, Runs.Timeout);

            Assert.DoesNotContain(controller.Lines, line => line.StartsWith("StartAcquisition"));
            Assert.Equal(InjectionStatus.Aborted, experiment.Injections[0].Status);
            Assert.Contains("Complete", controller.Lines);
            Assert.Equal(id, service.RunHost.ExitedWorkflowId);
        }

        [Fact]
        public void StopWorkflowCompletesTheRunAndAbortsTheActiveInjection()
        {
            using var service = StartAcquiringUntilStopped(Runs.NewExperiment(2), new CommonContext { InjectionCount = 2 }, out var id);
            var controller = service.Controller;

            // Unlike StopInjection, StopWorkflow ends the run as RunCompleted: injection 0 is
            // Aborted with no post-action, and injection 1 keeps ToBeAcquired with no status lines
            // at all.
            controller.StopWorkflow();
            service.WaitForEnd(id, Runs.Timeout);

            Assert.Equal(WorkflowRunStatus.RunCompleted, controller.Status);
            Assert.Equal(InjectionStatus.Aborted, controller.Experiment.Injections[0].Status);
            Assert.Equal(InjectionStatus.ToBeAcquired, controller.Experiment.Injections[1].Status);
            Assert.DoesNotContain("Injection 0: PostAcquiring", controller.Lines);
            Assert.Empty(Runs.StatusesOf(controller, 1));
            Assert.Equal(id, service.RunHost.ExitedWorkflowId);
        }

        [Fact]
        public void OverlapErrorSkipsThePostActionAndEndsTheRun()
        {
            using var service = new WorkflowService(
                Runs.NewExperiment(2, action: "Overlap"),
                builder => builder.RegisterType<OverlapAction>().Named<ActionBase>("Overlap"));
            // With Overlap as Action and ActionOnError Stop, injection 0 returns to ToBeAcquired
            // after PreAcquiring, its post-action never runs, and the run terminates with
            // injection 1 Terminated.
            var id = service.Run("CommonWorkflow", new CommonContext { InjectionCount = 2, ActionOnError = ErrorActionTypes.Stop }, Runs.Timeout);

            var statuses = Runs.StatusesOf(service.Controller, 0).ToList();
            Assert.Equal(new[] { "Queued", "PreAcquiring", "ToBeAcquired" }, statuses.Take(3));
            Assert.DoesNotContain("PostAcquiring", statuses);
            Assert.Contains("Terminate: Terminated", service.Controller.Lines);
            Assert.Equal(InjectionStatus.Terminated, service.Controller.Experiment.Injections[1].Status);
            Assert.Equal(id, service.RunHost.ExitedWorkflowId);
        }

        [Fact]
        public void WaitWorkflowResumeWaitsOnlyWithAStopPending()
        {
            // Read by the OnActivated callback each time WaitWorkflowResume is resolved, so
            // setting it later affects only later runs.
            var resumeBeforeTheStepRuns = false;
            using var service = new WorkflowService(Runs.NewExperiment(1), builder => builder.RegisterType<WaitWorkflowResume>().OnActivated(step =>
            {
                if (resumeBeforeTheStepRuns)
                {
                    // Notifies WorkflowResumed while the step is being activated, before its body
                    // runs.
                    step.Context.Resolve<RunController>().Notify(RunHostEvents.WorkflowResumed);
                }
            }));
            // Registered after the constructor has started the host; ResumeWorkflow runs
            // WaitWorkflowResume alone.
            service.Host.RegisterWorkflow<ResumeWorkflow, CommonContext>();
            var controller = service.Controller;

            // First case: with a stop pending, the step waits until Resume and outputs IsResuming
            // as true.
            controller.InjectionStopRequested = true;
            var stopped = new CommonContext();
            var id = service.Start("ResumeWorkflow", stopped);
            controller.Resume();
            service.WaitForEnd(id, Runs.Timeout);
            Assert.True(stopped.IsResuming);

            // Second case: with no stop pending the step does not wait and IsResuming stays false;
            // no Resume follows, so a wait here would end in a timeout.
            controller.InjectionStopRequested = false;
            var running = new CommonContext();
            service.Run("ResumeWorkflow", running, Runs.Timeout);
            Assert.False(running.IsResuming);

            // The resume comes once the step listens, before it runs.
            controller.InjectionStopRequested = true;
            // Third case: the resume notified during activation must not be lost, because no later
            // Resume call follows.
            resumeBeforeTheStepRuns = true;
            var resumedEarly = new CommonContext();
            service.Run("ResumeWorkflow", resumedEarly, Runs.Timeout);
            Assert.True(resumedEarly.IsResuming);
        }

        /// <summary>
        /// Starts the Common workflow with injection 0 acquired by an action that runs until it is
        /// stopped, and waits for that acquisition to run.
        /// </summary>
        private static WorkflowService StartAcquiringUntilStopped(Experiment experiment, CommonContext data, out string id)
        {
            ((Injection)experiment.Injections[0]).Action = "Waiting";
            var service = WithWaitingAction(experiment);
            id = service.Start("CommonWorkflow", data);
            // The line with Sample0 and no suffix marks injection 0's first pass reaching its
            // acquisition.
            Assert.True(service.Controller.WaitForLine("DoAcquisitionPrep: injection 0, raw file Sample0", Runs.Timeout));
            return service;
        }

        /// <summary>
        /// The service's wiring with the action "Waiting", which runs until it is stopped.
        /// </summary>
        private static WorkflowService WithWaitingAction(Experiment experiment)
        {
            // Each service builds its own container, so the Waiting registration applies to this
            // service only.
            return new WorkflowService(experiment, builder => builder.RegisterType<WaitingAction>().Named<ActionBase>("Waiting"));
        }

        /// <summary>
        /// A workflow of the one step that no workflow of the library uses.
        /// </summary>
        private class ResumeWorkflow : IWorkflow<CommonContext>
        {
            /// <summary>
            /// The id that Start and Run pass to pick this workflow.
            /// </summary>
            public string Id => "ResumeWorkflow";

            public int Version => 1;

            public void Build(IWorkflowBuilder<CommonContext> builder)
            {
                // Terminate on error ends the instance, which WorkflowService records as ended, so
                // a failing step cannot leave Run waiting until the timeout; Output copies the
                // step's IsResuming into the context the test reads.
                builder.StartWith<WaitWorkflowResume>().OnError(WorkflowErrorHandling.Terminate).Output(data => data.IsResuming, step => step.IsResuming);
            }
        }
    }
}

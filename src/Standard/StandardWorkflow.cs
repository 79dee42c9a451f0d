/*
 * Defines the standard experiment workflow for WorkflowCore: StartExperiment, then a loop that
 * takes each injection through RunInjection, PreAcquisition, the sample-acquire wait,
 * DoAcquisition and the sample-complete wait, then EndExperiment. The injection index travels in
 * CurrentInjection, which RunInjection reads as input and writes back as output. An error in
 * StartExperiment suspends the workflow, while errors in the steps marked Terminate end it.
 */
using System;
using Autofac;
using Microsoft.Extensions.Logging;
using Brimerel.Xcalibur.Common.Models.Experiment.Events;
using Brimerel.Xcalibur.Common.Models.Workflow;
using Brimerel.Xcalibur.Service.Contracts;
using Brimerel.Xcalibur.Service.Contracts.Action;
using Brimerel.Xcalibur.Service.Contracts.Workflow;
using Brimerel.Xcalibur.Service.Workflow.Standard.Steps;
using WorkflowCore.Interface;
using WorkflowCore.Models;

namespace Brimerel.Xcalibur.Service.Workflow.Standard
{
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public class StandardWorkflow : IWorkflow<StandardContext>
    {
        public string Id => "StandardWorkflow";

        public int Version => 1;

        public void Build(IWorkflowBuilder<StandardContext> builder)
        {
            // The loop runs while CurrentInjection < InjectionCount - 1. Starting from -1 with 3
            // injections, it runs for -1, 0 and 1, so RunInjection processes injections 0, 1 and
            // 2; with 0 injections it never runs. The always-true If then runs EndExperiment once.
            builder
                .StartWith<StartExperiment>()
                .OnError(WorkflowErrorHandling.Suspend)
                .While(data => data.CurrentInjection < data.InjectionCount - 1)
                    .Do((x) =>
                        x
                            .StartWith<RunInjection>()
                            .OnError(WorkflowErrorHandling.Terminate)
                            .Input(step => step.InjectionNumber, data => data.CurrentInjection)
                            .Output(data => data.CurrentInjection, step => step.InjectionNumber)
                            .Output(data => data.IsResuming, step => false)
                        .Then<PreAcquisition>()
                        .OnError(WorkflowErrorHandling.Terminate)
                        .Then<WaitSampleAcquire>()
                        .Then<DoAcquisition>()
                        .OnError(WorkflowErrorHandling.Terminate)
                        .Input(step => step.InjectionNumber, data => data.CurrentInjection)
                        .Then<WaitSampleComplete>()
                    )
                .If(data => true)
                    .Do(branch => branch
                        .StartWith(context => ExecutionResult.Next())
                        .Then<EndExperiment>()
                        )
                .OnError(WorkflowErrorHandling.Terminate);
        }        
    }
}

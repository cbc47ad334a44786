using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using ApplicationControl.Core.ActivityLog;
using ApplicationControl.Core.Macros;
using ApplicationControl.Core;
using ApplicationInterfaceLib.Core.Macros;
using Xunit;

namespace SelsaLia.Tests.Engine
{
    public class MacroExecutionTests
    {
        /// <summary>The executor factory with no host services, as the wait steps need none.</summary>
        [Fact]
        public void CancelStopsTheRunningStepAndTheRestOfTheSequence()
        {
            var sequence = new ActionSequence { Actions = { new ActionWait { TimeInMilliseconds = 20000 }, new ActionWait { TimeInMilliseconds = 20000 } } };
            // The program marks its main UI thread at start; macros then run their steps off it.
            if (!UiThreadUtil.IsMainUiThreadSet())
            {
                UiThreadUtil.SetMainUiThread();
            }
            var executor = new QuietMacroActionExecutorFactory().Create(sequence, null, null);
            var clock = Stopwatch.StartNew();

            var run = Task.Run(() => executor.Play(null));
            Thread.Sleep(300);
            executor.Cancel();

            Assert.True(run.Wait(TimeSpan.FromSeconds(5)));
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(5));
        }
    }
}

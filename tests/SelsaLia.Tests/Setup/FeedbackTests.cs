using System.Collections.Generic;
using Autofac;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.ViewModel.Feedback;
using Xunit;

namespace SelsaLia.Tests.Setup
{
    [Collection("settings")]
    public class FeedbackTests
    {
        [Fact]
        public void AnEmptyExpectedTextIsRefusedAndNothingIsSent()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake.Create<IAdvancedModeIndicator>(out _)).As<IAdvancedModeIndicator>();
            builder.RegisterType<RecognitionIssueViewViewModelValidator>().AsImplementedInterfaces();
            AppContainer.Container = builder.Build();
            Xamarin.Forms.Forms.Init();

            var cache = new SelsaLia.Core.Feedback.FeedbackDataCache(Fake.Create<DesktopDictation.DictationTarget.IApplicationTextFieldMonitor>(out _),
                new SelsaLia.Core.DictationTarget.DictationResultManager());
            var feedback = new FeedbackPageViewModel(Fake.Create<SelsaLia.Core.UI.NativeWindow.IWindowManager>(out _), null, cache, new ApplicationControl.Core.UserSessionDetails());

            feedback.OpenCategory(CategorySelectViewViewModel.Category.RecognitionIssue);
            var recognition = (RecognitionIssueViewViewModel)feedback.CategoryViewModel;

            Assert.False(feedback.ShowAdditionalInfo());
            Assert.True(recognition.HasErrors);
            Assert.Contains(nameof(RecognitionIssueViewViewModel.ExpectedText), recognition.Errors.Keys);
        }
    }
}

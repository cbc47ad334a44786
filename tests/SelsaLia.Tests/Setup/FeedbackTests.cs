using System.Collections.Generic;
using System.Linq;
using ApplicationControl.Core;
using ApplicationControl.Core.DictationTarget;
using ApplicationControl.Core.Recording;
using ApplicationInterfaceLib.Core;
using Autofac;
using DesktopDictation.DictationTarget;
using Interop.AnyModalCaptureCLR;
using Newtonsoft.Json;
using ResourceManagement;
using SelsaLia.Core.DictationTarget;
using SelsaLia.Core.DictationTarget.DictationResultGenerator;
using SelsaLia.Core.Feedback;
using SelsaLia.Core.UI.NativeWindow;
using SelsaLia.Core.UI.Pages.Feedback;
using SelsaLia.Core.UI;
using SelsaLia.Core.UI.ViewModel.Feedback;
using Xunit;

namespace SelsaLia.Tests.Setup
{
    /// <summary>
    /// The static container and resource bundle are replaced here, so this class stays in the
    /// serial "settings" collection.
    /// </summary>
    [Collection("settings")]
    public class FeedbackTests
    {
        [Fact]
        public void AnEmptyExpectedTextIsRefusedAndNothingIsSent()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake.Create<IAdvancedModeIndicator>(out _)).As<IAdvancedModeIndicator>();
            // Each test rebuilds the static container with the advanced mode indicator and the
            // recognition-issue validator.
            builder.RegisterType<RecognitionIssueViewViewModelValidator>().AsImplementedInterfaces();
            AppContainer.Container = builder.Build();
            // Forms is initialized before any Xamarin view is created.
            Xamarin.Forms.Forms.Init();

            var cache = new SelsaLia.Core.Feedback.FeedbackDataCache(Fake.Create<DesktopDictation.DictationTarget.IApplicationTextFieldMonitor>(out _),
                new SelsaLia.Core.DictationTarget.DictationResultManager());
            var feedback = new FeedbackPageViewModel(Fake.Create<SelsaLia.Core.UI.NativeWindow.IWindowManager>(out _), null, cache, new ApplicationControl.Core.UserSessionDetails());

            feedback.OpenCategory(CategorySelectViewViewModel.Category.RecognitionIssue);
            var recognition = (RecognitionIssueViewViewModel)feedback.CategoryViewModel;

            // With ExpectedText empty the form refuses to go on, and the error is keyed by the
            // property name.
            Assert.False(feedback.ShowAdditionalInfo());
            Assert.True(recognition.HasErrors);
            Assert.Contains(nameof(RecognitionIssueViewViewModel.ExpectedText), recognition.Errors.Keys);
        }

        [Fact]
        public void ARecognitionIssueSendsTheChosenCachedUtteranceWithWhatWasSaid()
        {
            var builder = new ContainerBuilder();
            builder.RegisterInstance(Fake.Create<IAdvancedModeIndicator>(out _)).As<IAdvancedModeIndicator>();
            builder.RegisterType<RecognitionIssueViewViewModelValidator>().AsImplementedInterfaces();
            AppContainer.Container = builder.Build();
            Xamarin.Forms.Forms.Init();
            var recognizer = Fake.Create<IAsyncRecognizer>(out var engine);
            CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(recognizer, null, null));
            try
            {
                // Two dictations written into an application; the cache offers them newest first.
                var textFields = Fake.Create<IApplicationTextFieldMonitor>(out var textFieldCalls);
                // Every call returns a new fake text field, so each result counts as written into
                // an application.
                textFieldCalls.Answers[nameof(IApplicationTextFieldMonitor.GetActiveApp)] = _ => Fake.Create<IApplicationTextField>(out Fake _);
                var results = new DictationResultManager();
                var cache = new FeedbackDataCache(textFields, results);
                foreach (var text in new[] { "the patient denies chest pain", "no known drug allergies" })
                {
                    var result = new DictationResult();
                    // Only results on the text field dictation id are expected in the cache offer.
                    result.AddResultAlternative(new DictationResultAlternative { fieldId = SharedRecognizerFieldIds.TextFieldDictationFieldId, text = text });
                    results.FireResultFinalized(new ResultFinalizedEventArgs(recognizer, result, RecordingGroup.All));
                }
                var windows = Fake.Create<IWindowManager>(out _);
                var feedback = new FeedbackPageViewModel(windows, null, cache, new UserSessionDetails { LoginName = "alice" });

                var categories = ((CategorySelectView)feedback.CurrentView).ViewModel;
                var recognitionIssue = categories.Categories.Single(c => c.Category == CategorySelectViewViewModel.Category.RecognitionIssue);
                recognitionIssue.OpenCategoryForm.Execute(recognitionIssue);
                var recognition = (RecognitionIssueViewViewModel)((RecognitionIssueView)feedback.CurrentView).BindingContext;
                // The offer is newest first, so index 1 below is the earlier dictation.
                Assert.Equal(new[] { "no known drug allergies", "the patient denies chest pain" }, recognition.Utterances.Select(u => u.Text));
                recognition.SelectedUtterance = recognition.Utterances[1];
                recognition.ExpectedText = "the patient denies chest pain today";
                Click(feedback.CurrentButtons, "Feedback.Buttons.Next");
                var additionalView = (AdditionalInfoView)feedback.CurrentView;
                ((Xamarin.Forms.IButtonController)additionalView.FindByName("frequencySometimes")).SendClicked();
                additionalView.ViewModel.Message = "drops the last word";
                Click(feedback.CurrentButtons, "Feedback.Buttons.Send");

                // Sending writes exactly one annotation log on the recognizer.
                var sent = engine.Calls.Single(c => c.Name == nameof(IAsyncRecognizer.addResultAnnotationLog));
                Assert.Equal(ResultAnnotationLogConstants.UserFeedback, sent.Args[1]);
                // The third argument is a JSON object whose values are all strings.
                var report = JsonConvert.DeserializeObject<Dictionary<string, string>>((string)sent.Args[2]);
                Assert.Equal("RecognitionIssue", report["category"]);
                Assert.Equal("alice", report["user"]);
                Assert.Equal("the patient denies chest pain", report["recognizedText"]);
                Assert.Equal("the patient denies chest pain today", report["expectedText"]);
                Assert.Equal("Sometimes", report["frequency"]);
                Assert.Equal("drops the last word", report["message"]);
            }
            finally
            {
                CommonResourceProvider.Instance.SetBundle(new CommonResourcesBundle(null, null, null));
            }
        }

        /// <summary>
        /// Clicks the button of a feedback step's button row by its text.
        /// </summary>
        private static void Click(Xamarin.Forms.View buttons, string textKey)
        {
            var row = (Xamarin.Forms.StackLayout)((Xamarin.Forms.ContentView)buttons).Content;
            ((Xamarin.Forms.IButtonController)row.Children.OfType<Xamarin.Forms.Button>().Single(b => b.Text == (Localization.Get(textKey) ?? textKey))).SendClicked();
        }
    }
}

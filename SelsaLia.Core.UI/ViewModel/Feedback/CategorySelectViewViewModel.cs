using System;
using System.Collections.Generic;
using System.Windows.Input;
using ResourceManagement;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.ViewModel.Feedback
{
    /// <summary>
    /// The first feedback step: which kind of problem to report.
    /// </summary>
    public class CategorySelectViewViewModel : BaseViewModel
    {
        public enum Category { RecognitionIssue, FormattingIssue, GeneralFeedback }

        /// <summary>
        /// One choice in the list; picking it runs OpenCategoryForm.
        /// </summary>
        public class CategoryType
        {
            public CategoryType(Category category, ICommand openCategoryForm)
            {
                Category = category;
                OpenCategoryForm = openCategoryForm;
            }

            public Category Category { get; }

            public string Name => Text($"Feedback.Category.{Category}");

            public string Description => Text($"Feedback.Category.{Category}.Desc");

            public ICommand OpenCategoryForm { get; }
        }

        public event EventHandler<Category> CategorySelected;

        public CategorySelectViewViewModel()
        {
            var openCategoryForm = new Command<CategoryType>(type => CategorySelected?.Invoke(this, type.Category));
            Categories = new List<CategoryType>
            {
                new CategoryType(Category.RecognitionIssue, openCategoryForm),
                new CategoryType(Category.FormattingIssue, openCategoryForm),
                new CategoryType(Category.GeneralFeedback, openCategoryForm)
            };
        }

        public List<CategoryType> Categories { get; }

        /// <summary>
        /// Like the Translate markup, an unknown key shows as itself.
        /// </summary>
        private static string Text(string key) => Localization.Get(key) ?? key;
    }
}

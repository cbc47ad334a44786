/*
 * Builds Xamarin.Forms pages and content views by resolving both the view and its view model from
 * the shared Autofac container in AppContainer. The argument overloads resolve the view model
 * first with positional constructor arguments. They then pass that same instance into the view's
 * resolution and bind it only if the view has not bound itself.
 */
using SelsaLia.Core.UI.Pages;
using System;
using Autofac;
using SelsaLia.Core.UI;
using System.Linq;
using Autofac.Core;
using Xamarin.Forms;

namespace SelsaLia.macOS.UI
{
    public class PageFactory : IPageFactory
    {
        /// <summary>
        /// The view model is resolved after the page, so it replaces any BindingContext the page's
        /// constructor set.
        /// </summary>
        public PageType Create<PageType, ViewModel>() where PageType : Page
        {
            var page = AppContainer.Container.Resolve<PageType>();
            page.BindingContext = AppContainer.Container.Resolve<ViewModel>();
            return page;
        }

        public PageType Create<PageType>() where PageType : Page
        {
            return AppContainer.Container.Resolve<PageType>();
        }


        public PageType Create<PageType, ViewModel>(params object[] viewModelArguments) where PageType : Page
        {
            // Each argument is matched by index, so Create<P, VM>("a", 5) supplies "a" to the view
            // model constructor's first parameter and 5 to its second.
            Parameter[] parameters = new Parameter[viewModelArguments.Count()];
            for (int i = 0; i < viewModelArguments.Count(); i++)
            {
                parameters[i] = new PositionalParameter(i, viewModelArguments[i]);
            }
            var viewModel = AppContainer.Container.Resolve<ViewModel>(parameters);
            // A view constructor that takes the view model's runtime type receives this instance
            // rather than a freshly resolved one.
            var typedParameter = new TypedParameter(viewModel.GetType(), viewModel);
            var page = AppContainer.Container.Resolve<PageType>(typedParameter);
            // A view that received the view model through its constructor may already be bound,
            // and that binding is kept.
            if (page.BindingContext == null)
            {
                page.BindingContext = viewModel;
            }

            return page;
        }


        public ContentViewType CreateContentView<ContentViewType, ViewModelType>() where ContentViewType : ContentView
        {
            var page =AppContainer.Container
                .Resolve<ContentViewType>();
            page.BindingContext = AppContainer.Container.Resolve<ViewModelType>();
            return page;
        }

        /// <summary>
        /// Same flow as the page overload, but for ContentView.
        /// </summary>
        public ContentViewType CreateContentView<ContentViewType, ViewModelType>(params object[] viewModelArguments) where ContentViewType : ContentView
        {
            Parameter[] parameters = new Parameter[viewModelArguments.Count()];
            for (int i = 0; i < viewModelArguments.Count(); i++)
            {
                parameters[i] = new PositionalParameter(i, viewModelArguments[i]);
            }
            var viewModel = AppContainer.Container.Resolve<ViewModelType>(parameters);
            var typedParameter = new TypedParameter(viewModel.GetType(), viewModel);
            var page = AppContainer.Container.Resolve<ContentViewType>(typedParameter);
            if (page.BindingContext == null)
            {
                page.BindingContext = viewModel;
            }

            return page;
        }
    }
}

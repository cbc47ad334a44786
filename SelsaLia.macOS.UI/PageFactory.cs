/*
 * Builds Xamarin.Forms pages and content views from the Autofac container in
 * AppContainer.Container and pairs each one with a view model resolved from the same container.
 * The overloads without arguments always assign the resolved view model to BindingContext. The
 * overloads with arguments resolve the view model first and pass it into the view's constructor.
 * They assign BindingContext only when that constructor left it null.
 */
using System;
using System.Linq;
using Autofac;
using Autofac.Core;
using SelsaLia.Core.UI.Pages;
using SelsaLia.Core.UI;

using Xamarin.Forms;

namespace SelsaLia.macOS.UI
{
    public class PageFactory : IPageFactory
    {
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

        /// <summary>
        /// Each argument becomes a PositionalParameter at its array index, so the order given must
        /// match the view model constructor's parameter order. With no arguments the array is empty
        /// and the view model resolves as usual.
        /// </summary>
        public PageType Create<PageType, ViewModel>(params object[] viewModelArguments) where PageType : Page
        {
            Parameter[] paramArray = new Parameter[viewModelArguments.Count()];
            for (int index = 0; index < viewModelArguments.Count(); index++)
            {
                paramArray[index] = new PositionalParameter(index, viewModelArguments[index]);
            }

			var viewModel = AppContainer.Container.Resolve<ViewModel>(paramArray);
            // The parameter is keyed by the view model's runtime type, so only a page constructor
            // parameter of exactly that type receives this instance.
            var parameters = new TypedParameter(viewModel.GetType(), viewModel);
			
			var page = AppContainer.Container.Resolve<PageType>(parameters);

			if (page.BindingContext == null)
				page.BindingContext = viewModel;
            
            return page;
        }

        public ContentViewType CreateContentView<ContentViewType, ViewModelType>() where ContentViewType : ContentView
        {
			var contentView = AppContainer.Container.Resolve<ContentViewType>();
			contentView.BindingContext = AppContainer.Container.Resolve<ViewModelType>();
            return contentView;
        }

		public ContentViewType CreateContentView<ContentViewType, ViewModelType>(params object[] viewModelArguments) where ContentViewType : ContentView
		{
			Parameter[] paramArray = new Parameter[viewModelArguments.Count()];
			for (int index = 0; index < viewModelArguments.Count(); index++)
			{
				paramArray[index] = new PositionalParameter(index, viewModelArguments[index]);
			}

			var viewModel = AppContainer.Container.Resolve<ViewModelType>(paramArray);
			var parameters = new TypedParameter(viewModel.GetType(), viewModel);

			var contentView = AppContainer.Container.Resolve<ContentViewType>(parameters);

			if (contentView.BindingContext == null)
				contentView.BindingContext = viewModel;

			return contentView;
		}
    }
}

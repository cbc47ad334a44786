using Xamarin.Forms;

namespace SelsaLia.Core.UI.Pages
{
    /// <summary>
    /// Builds pages and content views together with their view models.
    /// </summary>
    public interface IPageFactory
    {
        PageType Create<PageType>() where PageType : Page;

        PageType Create<PageType, ViewModel>() where PageType : Page;

        /// <summary>
        /// The arguments go to the view model constructor by position.
        /// </summary>
        PageType Create<PageType, ViewModel>(params object[] viewModelArguments) where PageType : Page;

        ContentViewType CreateContentView<ContentViewType, ViewModelType>() where ContentViewType : ContentView;

        ContentViewType CreateContentView<ContentViewType, ViewModelType>(params object[] viewModelArguments) where ContentViewType : ContentView;
    }
}

/*
 * Creates IBindingValidator instances, such as one to pass to a ViewModelBase constructor.
 */
namespace WelreVan.Common.Core.Validation
{
    public interface IBindingValidatorFactory
    {
        IBindingValidator Create();
    }
}

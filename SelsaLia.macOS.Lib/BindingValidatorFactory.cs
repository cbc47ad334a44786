/*
 * Supplies IBindingValidatorFactory; Create returns null, never a validator instance.
 */
using WelreVan.Common.Core.Validation;

namespace SelsaLia.macOS.Lib
{
	public class BindingValidatorFactory : IBindingValidatorFactory
	{
		public IBindingValidator Create()
		{
			return null;
		}
	}
}

/*
 * A Label whose only added behaviour is running, by name, a command property on its
 * BindingContext. The property is found by reflection, and the command runs with a null parameter
 * only when CanExecute(null) returns true.
 */
using WelreVan.Common.Core;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using Xamarin.Forms;

namespace SelsaLia.Core.UI.Element
{
    public class FormattedTextLabel : Label
    {
        public void ExecuteCommandInLink(string command)
        {
            var dataContext = BindingContext;
            if (dataContext != null)
            {
                // A property declared as GenericCommand also matches on its name alone. Even so,
                // the ICommand type test on its value below still decides whether anything runs.
                var property = dataContext
                    .GetType()
                    .GetProperties()
                    .FirstOrDefault(x =>
                        (typeof(ICommand).IsAssignableFrom(x.PropertyType) || 
                        x.PropertyType == typeof(GenericCommand))
                        && string.Equals(x.Name, command, StringComparison.CurrentCultureIgnoreCase));
                if (property != null)
                {
                    if (property.GetValue(dataContext) is ICommand commandValue)
                    {
                        if (commandValue.CanExecute(null))
                        {
                            commandValue.Execute(null);
                        }
                    }
                }
            }
        }
    }
}

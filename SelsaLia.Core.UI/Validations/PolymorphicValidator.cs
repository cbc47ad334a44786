/*
 * Validates each item of a SafeObservableCollection property with a validator chosen by the item's
 * runtime type, and merges the items' failures under the collection's property path. Validators
 * are registered per derived type through Add; Validate then walks the collection and builds a
 * child context for each item that has a match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using FluentValidation.Results;
using FluentValidation.Validators;

namespace SelsaLia.Core.UI.Validations
{
    public class PolymorphicValidator<TBaseClass> : NoopPropertyValidator
    {
        readonly Dictionary<Type, IValidator> _derivedValidators = new Dictionary<Type, IValidator>();

        public PolymorphicValidator<TBaseClass> Add<TDerived>(IValidator<TDerived> derivedValidator) where TDerived : TBaseClass {
            // Lookup uses the exact runtime type, so a validator does not cover subclasses of its
            // type. Registering the same type again replaces the earlier validator, and returning
            // this lets calls chain.
            _derivedValidators[typeof (TDerived)] = derivedValidator;
            return this;
        }

        public override IEnumerable<ValidationFailure> Validate(PropertyValidatorContext context)
        {
            // A null value, or one that is not a SafeObservableCollection of TBaseClass, yields no
            // failures.
            if (context.PropertyValue == null)
            {
                return Enumerable.Empty<ValidationFailure>();
            }
            var collection = context.PropertyValue as SafeObservableCollection<TBaseClass>;
            {
                if (collection == null)
                {
                    return Enumerable.Empty<ValidationFailure>();
                }

                var allFailures = new List<ValidationFailure>();
                int i = 0;
                foreach (TBaseClass runtimeValue in collection)
                {
                    Type derivedType = runtimeValue.GetType();
                    IValidator derivedValidator;
                    if (_derivedValidators.TryGetValue(derivedType, out derivedValidator))
                    {
                        IValidationContext validationContext = ValidationContext<object>.GetFromNonGenericContext(context.ParentContext).CloneForChildValidator(runtimeValue);

                        validationContext.PropertyChain.Add(context.Rule.PropertyName);
                        // The index counts every item, including skipped ones, so failures on the
                        // third item carry indexer 2 after the property name.
                        validationContext.PropertyChain.AddIndexer(i);
                        IList<ValidationFailure> failures = derivedValidator.Validate(
                            validationContext).Errors;
                        allFailures.AddRange(failures);
                    }

                    i++;
                }

                return allFailures;
            }
        }
    }
}

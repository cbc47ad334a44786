namespace WelreVan.Common.Core.Validation
{

    /// <summary>
    /// Constants to be used in the <see cref="IBindingValidator.ValidationRequested"/>
    /// </summary>
    public static class ValidationConstants
    {
        /// <summary>
        /// will ignore if result has this prefix
        /// </summary>
        public const string IGNORE = "#IGNORE#";

        /// <summary>
        /// marks the result as a warning if it has this prefix
        /// </summary>
        public const string WARNING = "#WARNING#";
    }
}

using System;

namespace SelsaLia.Core.UI.Converters
{
    /// <summary>Documents the supported input and output types of a value converter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ValueConversionAttribute : Attribute
    {
        /// <summary>Documents the input and output types of a data transfer operation.
        /// </summary>
        /// <param name="input">The type of input.</param>
        /// <param name="output">The type of output.</param>
        public ValueConversionAttribute(
            Type input,
            Type output)
        {
        }

        /// <summary>Gets the type of the input parameter of a data transfer operation.
        /// </summary>
        /// <value>The type of input parameter.</value>
        public Type ParameterType { get; set; }
    }
}

// Stand-in for Xamarin.Forms.Platform.macOS (macOS host): the renderer registration attribute, written from its callers.
using System;

namespace Xamarin.Forms
{
    /// <summary>Registers a renderer type for an element type; Forms.Init hands these to the Registrar.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type element, Type renderer) : base(element, renderer)
        {
        }
    }
}

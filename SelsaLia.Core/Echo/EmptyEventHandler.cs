/*
 * Parameterless callback signature, used by the messenger events that carry no data.
 */
namespace SelsaLia.Core.Echo
{
    public delegate void EmptyEventHandler();
}

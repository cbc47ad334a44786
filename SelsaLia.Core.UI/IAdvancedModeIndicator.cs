namespace SelsaLia.Core.UI
{
    public interface IAdvancedModeIndicator
    {
        /// <summary>
        /// True when the current input event asks for advanced mode (Shift held on macOS).
        /// </summary>
        bool IsAdvancedModeEvent();
    }
}

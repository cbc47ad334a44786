namespace SelsaLia.Core.Settings
{
    /// <summary>
    /// One of the values a setting offers, with the text a menu shows for it.
    /// </summary>
    public class SettingChoice
    {
        public string Display { get; set; }

        public object Value { get; set; }
    }
}

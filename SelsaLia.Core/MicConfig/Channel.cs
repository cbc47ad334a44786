/*
 * A recording channel identified only by its public name field, with two shared predefined
 * instances that AudioSource hands out.
 */
namespace SelsaLia.Core.MicConfig
{
    public class Channel
    {
        public Channel() { }

        public static readonly Channel CHANNEL_8000_BLUETOOTH = new Channel { name = "8000-bluetooth" };
        public static readonly Channel CHANNEL_11025_HQ = new Channel { name = "11025-hq" };

        public string name;
    }
}

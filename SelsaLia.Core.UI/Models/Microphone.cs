/*
 * Pairs a microphone's identifier with its display name.
 */
namespace SelsaLia.Core.UI.Models
{
	public class Microphone
	{
		public string Id { get; set; }
		public string Name { get; set; }
	}
}

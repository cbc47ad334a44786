/*
 * Holds a file's type, its name and the list of results imported from it.
 */
using System.Collections.Generic;
namespace SelsaLia.Core.UI.Models
{
	public class ImportResult
	{
		public string FileType { get; set; }
		public string FileName { get; set; }
		public List<object> Results { get; set; }
	}
}

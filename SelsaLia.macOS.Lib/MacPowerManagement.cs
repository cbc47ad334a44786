/*
 * Reports no power-scheme data on macOS: both processor states are 0, the scheme name is empty and
 * results are always available. ToJson serializes these values plus the local read time as a flat
 * string-to-string JSON object.
 */
using System;
using System.Collections.Generic;
using SelsaLia.Core;
using Newtonsoft.Json;

namespace SelsaLia.macOS.Lib
{
	public class MacPowerManagement : IPowerManagement
	{
		public int MaxProcessorState
		{
			get
			{
				return 0;
			}
		}

		public int MinProcessorState
		{
			get
			{
				return 0;
			}
		}

		public string SchemeName
		{
			get
			{
				return string.Empty;
			}
		}

		public bool ResultsAvailable
		{
			get
			{
				return true;
			}
		}

		public string ToJson()
		{
			var results = new Dictionary<string, string>();
			
			results.Add("SchemeName", this.SchemeName);
			results.Add("MinProcessorState", this.MinProcessorState.ToString());
			results.Add("MaxProcessorState", this.MaxProcessorState.ToString());
			// In a custom format, "/" is the current culture's date separator.
			results.Add("TimeRead", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
			return JsonConvert.SerializeObject(results);
		}
	}
}

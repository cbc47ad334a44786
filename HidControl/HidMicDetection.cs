using System;
using System.Collections.Generic;
using System.Linq;
using DesktopDictation.Config;

namespace HidControl
{
	public static class HidMicDetection
	{
		// Olympus devices have the option of reporting "Microphone Control (x)" or "Microphone Streaming (x)" as the device name
		//  depending on which driver version is installed.
		// Olympus devices can also fall back to keyboard-mode so it is critical to detect. Sadly Olympus doesn't differentiate their device names
		// for driver-mode and keyboard-mode except for the versions of firmware that we haven't seen (yet)
		// Known old format: Microphone Control (DR), RM-4XXX
		// Known new format: Microphone Streaming (4010P), Audio Control (RM), (2300P) Speech Processing
		//   OLD: WinUsb Device - RM-4010P, Microphone Streaming (4010P), Microphone Control (DR)
		//   NEW: WinUsb Device - RM-4010P, Audio Control (RM), Microphone Streaming (4010P) (DR)
		private const string DirectRecMediaName = "Microphone Control (DR)";
		private const string NewRecMediaName = "Audio Control (RM)";

		/// <summary>
		/// Order only matters for cost; any family match returns true, and null or empty names give
		/// false.
		/// </summary>
		public static bool IsProbablySupportedMic(string deviceName)
		{
			if (IsProbablyPhilipsSpeechMike(deviceName)) return true;
			if (IsProbablyOlympusDirectRec(deviceName)) return true;
			if (IsProbablyDictaphonePowerMic(deviceName)) return true;
			return false;
		}

		/// <summary>
		/// True only when both names fall into the same family; two unrecognised names are not
		/// considered the same.
		/// </summary>
		public static bool IsProbablySameTypeOfMic(string deviceName1, string deviceName2)
		{
			if (IsProbablyPhilipsSpeechMike(deviceName1) && IsProbablyPhilipsSpeechMike(deviceName2)) return true;
			if (IsProbablyOlympusDirectRec(deviceName1) && IsProbablyOlympusDirectRec(deviceName2)) return true;
			if (IsProbablyDictaphonePowerMic(deviceName1) && IsProbablyDictaphonePowerMic(deviceName2)) return true;
			return false;
		}

		public static bool IsProbablyPhilipsSpeechMike(string deviceName)
		{
			return !string.IsNullOrEmpty(deviceName) && deviceName.Contains("SpeechMike");
		}

		public static bool IsProbablyDictaphonePowerMic(string deviceName)
		{
			// Any name containing "Dictaphone" counts, not only PowerMic models.
			return !string.IsNullOrEmpty(deviceName) && (deviceName.Contains("PowerMic") || deviceName.Contains("Dictaphone"));
		}

		public static bool IsProbablyOlympusDirectRec(string deviceName)
		{
			if (string.IsNullOrEmpty(deviceName)) return false;
			// All of them have this
			bool result = deviceName.Contains("DirectRec") || deviceName.Contains(DirectRecMediaNameTruncated) || deviceName.Contains(NewRecMediaNameTruncated) || (deviceName.Contains("Microphone Streaming") && (deviceName.Contains("DR") || deviceName.Contains("RM")));
			// Model numbers are a fallback for names that carry only the model, such as "WinUsb
			// Device - RM-4010P".
			if (!result) result = !string.IsNullOrEmpty(OlympusMicModelNumbers.FirstOrDefault(m => deviceName.Contains(m)));
			return result;
		}

		// Sometimes we have a device that may or may not have been updated to support buttons/drivers
		// This checks against the new config list the differentiates "up-to-date" mics from "alternate" mics that may need keyboard mode
		public static bool IsDeviceInKeyboardModeConfigList(string deviceName)
		{
			// An empty or missing setting disables the keyboard-mode list entirely.
			if (string.IsNullOrEmpty(AltMicNames)) return false;
			// The setting is a comma-separated list; entries are trimmed, so "a, b" matches "b".
			// An empty entry such as from a trailing comma is skipped; a null deviceName
			// throws.
			return !string.IsNullOrEmpty(AltMicNames.Split(',').Select(m => m.Trim()).ToList().FirstOrDefault(e => e.Length > 0 && deviceName.Contains(e)));
		}

		// Examples of names we've seen are:
		//    OLD: WinUsb Device - RM-4010P, Microphone Streaming (4010P), Microphone Control (DR)
		//    NEW: WinUsb Device - RM-4010P, Audio Control (RM), Microphone Streaming (4010P) (DR)
		private static readonly string DirectRecMediaNameTruncated = DirectRecMediaName.Substring(0, 15); // Hidprovider doesn't handle languages
		/// <summary>
		/// First 16 characters, i.e. "Audio Control (R".
		/// </summary>
		private static readonly string NewRecMediaNameTruncated = "Audio Control (RM)".Substring(0, 16); // Hidprovider doesn't handle languages
		private static readonly List<string> OlympusMicModelNumbers = new List<string> { "RM-4010P", "RM-4015P", "RM-4110S", "DR-1200", "DR-2300" };

		/// <summary>
		/// Read once when the class is first used; later setting changes are not seen until
		/// restart.
		/// </summary>
		private static readonly string AltMicNames = AppSettings.Get(SettingKeys.KeyboardMicSelectOptions, string.Empty);
	}
}

/*
 * Defines the contract every device handler meets: Initialize and Dispose for its lifetime, events
 * for connect, disconnect, barcode and button input, and queries for devices and model number,
 * plus LED control. Also declares the recording and button mode enums that the Core interfaces
 * use.
 */
using System;
using System.Collections.Generic;

namespace HidControl
{
	public enum RecordingMode
	{
		Unknown = 0,
		Classic = 1,
		Noisy = 2,
		Quiet = 3
	}

	public enum ButtonMode
	{
		Unknown = 0,
		Driver = 1,
		Keyboard = 2,
		// The two modes of a microphone's back button: correction with backup, or tagging.
		CorrectionWithBackup = 3,
		Tagging = 4
	}

	public interface IHidHandler : IDisposable
	{
		event EventHandler<HidConnectedEventArgs> DeviceConnected;

		event EventHandler<HidDisconnectedEventArgs> DeviceDisconnected;

		event EventHandler<HidBarcodeScannedEventArgs> BarcodeScanned;

		event EventHandler<HidButtonPressedEventArgs> ButtonPressed;

		/// <summary>
		/// Unlike ButtonPressed, this event's args carry a Handled flag that subscribers can set.
		/// </summary>
		event EventHandler<PreviewHidButtonPressedEventArgs> PreviewButtonPressed;

		void Initialize();

		HidInfo GetLastUsedDeviceInfo();

		List<HidInfo> GetAllDevices();

		string GetModelNumber(string deviceName = "");

		void SetLed(int ledIndex, HidLedColor color, HidLedState state);
	}
}

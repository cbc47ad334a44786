/*
 * Wraps a per-process RemoteSSOControl channel identified by a process id and re-raises its events
 * with itself as sender. Opening, sending and requesting users all catch and log their exceptions
 * instead of passing them to the caller. The user-updated path merges process-wide settings into
 * each incoming notification before forwarding it.
 */
using System;
using System.Reflection;
using log4net;
using RemoteClient;
using DesktopDictation.RemoteClient;
using ApplicationInterfaceLib.Core;
using DesktopDictation.Config;

namespace DesktopDictation.DictationTarget
{


	/// <summary>
	/// Two instances are equal exactly when their ProcId values match, and the hash is the id
	/// itself, so a hashed set or dictionary holds at most one wrapper per process.
	/// </summary>
	public class RemoteSSO : IEquatable<RemoteSSO>
	{
		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		public event EventHandler ChannelDisconnected;
		public event EventHandler<SSOUserUpdatedArgs> SSOUserUpdated;

		private readonly RemoteSSOControl _ssoControl;
		private SSOUserUpdatedArgs _lastSSOArgs;

		public readonly uint ProcId;

		public RemoteSSO(uint procId)
		{
			ProcId = procId;
			_ssoControl = new RemoteSSOControl(procId);
			_ssoControl.SSOUserUpdated += new EventHandler<SSOUserUpdatedArgs>(SSOControl_SSOUserUpdated);
			_ssoControl.ChannelDisconnected += new EventHandler<ChannelDisconnectedEventArgs>(ssoControl_ChannelDisconnected);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as RemoteSSO);
		}

		public bool Equals(RemoteSSO arg)
		{
			return arg != null ? (arg.ProcId == this.ProcId) : false;
		}

		public override int GetHashCode()
		{
			return (int)ProcId;
		}

		/// <summary>
		/// Returns false rather than throwing when opening the channel fails, and logs the
		/// exception message at Info.
		/// </summary>
		public bool StartSSOControl()
		{
			try
			{
				_ssoControl.Open();
				return true;
			}
			catch (System.Exception e)
			{
				// most common when Standard User is logged in.
				_log.Info(string.Format("Channel[{0}] RemoteSSO: StartSSOControl Exception: {1}", ProcId, e.Message));
			}
			return false;
		}

		/// <summary>
		/// Desktop Dragon user name.  Desktop Dragon supports the SSO.
		/// </summary>
		/// <param name="userName"></param>
		public void SendDDUser(string userName)
		{
			try
			{
				_ssoControl.SendDDUser(userName);
			}
			catch (System.Exception e)
			{
				// Happens periodically, including Access Denied, Routine stuff.
				_log.Info(string.Format("Channel[{0}] RemoteSSO: SendDDUser Exception: {1}", ProcId, e.Message));
			}
		}

		public void RequestSSOUser()
		{
			try
			{
				// Common just after engine shuts down and RemoteExtension is still running and gets horrible Pseudo-security ACCESS DENIED response.
				_ssoControl.RequestSSOUser();
			}
			catch (System.Exception e)
			{
				_log.Info(string.Format("Channel[{0}] RemoteSSO: RequestSSOUser Exception: {1}", ProcId, e.Message));
			}
		}

		/// <summary>
		/// Returns early when the args are not SSOUserUpdatedArgs or nobody subscribes, so in those
		/// cases neither the settings nor _lastSSOArgs change.
		/// </summary>
		private void SSOControl_SSOUserUpdated(object sender, EventArgs e)
		{
			var args = e as SSOUserUpdatedArgs;
			if (args == null)
			{
				return;
			}

			if(SSOUserUpdated == null)
			{
				return;
			}

			// The plugin-supplied uppercase flag is kept if already true and otherwise taken from
			// the global setting, while FDUsernameOnly is always overwritten by the global value.
			args.SsoSettings.UppercaseUsername = args.SsoSettings.UppercaseUsername || SSOSettingsFactory.SsoSettings.UppercaseUsername; // update from plugin
			args.SsoSettings.FDUsernameOnly = SSOSettingsFactory.SsoSettings.FDUsernameOnly;

			// Logs the user id only when it differs from the previous notification's, including
			// the first time, when _lastSSOArgs is null.
			if (_lastSSOArgs?.UserId != args.UserId)
			{
				_log.Info(args.UserId);
			}
			_lastSSOArgs = args;

			SSOUserUpdated(this, args);
		}

		private void ssoControl_ChannelDisconnected(object sender, ChannelDisconnectedEventArgs e)
		{
			_log.Info(string.Format("Channel[{0}] RemoteSSO: ChannelDisconnected.", ProcId));
			ChannelDisconnected?.Invoke(this, null);
		}

	}
}

/*
 * Field-only data holders for patient identifiers, a user id and application login details, plus
 * an interface that returns config group names and the machine name and takes server XML and
 * client string settings.
 */
using System.Xml;
using System.Collections.Generic;

namespace DesktopDictation.RemoteContract
{
	public class EmrPatientData
	{
		public string AccountNumber;
		public string MRN;
		public string SystemId;
	}

	public class EmrUserData
	{
		public string Id;
	}

	public class RemoteAppData
	{
		public string ApplicationType;
		public string UserId;
		public string Application;
		public string AuthName;
		public string AuthKey;
		public string Account;
		public string InitString;
	}

	public interface IConfigSystem
	{
		string GetConfigGroupNames();

		void SetServerConfig(XmlDocument serverConfigXml);
		void SetFDClientConfigs(Dictionary<string, string> fdClientConfigs);
		string GetMachineName();
	}
}

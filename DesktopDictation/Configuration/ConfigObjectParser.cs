/*
 * Converts configuration values between objects and XML fragments that have no root element, using
 * XmlSerializer. Parse wraps a fragment in the configured root tag before deserializing, and ToXml
 * serializes a value and strips that tag again, so both sides use the same root tag. TryParse
 * builds on Parse and counts only non-default results as success.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using log4net;

namespace Configuration
{
	public class ConfigObjectParser
	{
		private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		private readonly string _rootTag;

		public ConfigObjectParser(string rootTag = "xml")
		{
			_rootTag = rootTag;
		}

		public virtual T Parse<T>(string xml)
		{
			if (xml == null)
				return default(T);

			// Trimming and wrapping lets several sibling elements parse as one document: with root
			// "xml", "<A>1</A>" becomes "<xml><A>1</A></xml>", so T must deserialize from that
			// root element name.
			xml = "<" + _rootTag + ">" + xml.Trim() + "</" + _rootTag + ">";

			try
			{
				using (TextReader reader = new StringReader(xml))
				{
					var settings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment };
					XmlReader xmlReader = XmlReader.Create(reader, settings);
					var serializer = new XmlSerializer(typeof(T));
					return (T)serializer.Deserialize(xmlReader);
				}
			}
			catch (InvalidOperationException)
			{
				// XmlSerializer reports malformed or mismatched input as
				// InvalidOperationException, which is logged and turned into default(T); other
				// exceptions propagate to the caller.
				_log.Warn($"Could not parse XML: {xml}, tried to parse to '{typeof(T)}'");
				return default(T);
			}
		}

		public virtual string ToXml<T>(string key, T value)
		{
			var serializer = new XmlSerializer(typeof(T));
			var writerSettings = new XmlWriterSettings { OmitXmlDeclaration = true };
			var namespaces = new XmlSerializerNamespaces();
			// Mapping an empty prefix to an empty namespace keeps the xsi and xsd declarations off
			// the root element.
			namespaces.Add("", "");
			using (TextWriter writer = new StringWriter())
			using (XmlWriter xmlWriter = XmlWriter.Create(writer, writerSettings))
			{
				serializer.Serialize(xmlWriter, value, namespaces);
				xmlWriter.Flush();
				var xml = writer.ToString();
				// A value without content serializes as an empty root element, an empty fragment.
				if (xml.EndsWith("/>"))
					return string.Empty;
				// Assumes the serialized text starts with "<" + rootTag + ">"; for "xml" that
				// skips 5 characters, and the closing root tag is dropped.
				var xmlStart = _rootTag.Length + 2; // < >
				return xml.Substring(xmlStart, xml.Length - xmlStart - (xmlStart + 1));
			}
		}

		public virtual bool TryParse<T>(string xml, out T result)
		{
			try
			{
				result = Parse<T>(xml);
				var def = default(T);
				// A null result throws on Equals and ends in the catch below, so null also yields
				// false.
				return !result.Equals(def);
			}
			catch
			{
				result = default(T);
				return false;
			}
		}
	}
}

/*
 * Base for every setting source: holds a key and a string value taken from one XML entry element.
 * LoadFromXml matches the key and value attributes in any letter case, such as KEY or Value.
 * Without a value attribute, the element's inner XML becomes the value and IsXmlObject is set, so
 * the value is saved back as element content.
 */
using System.Xml;

namespace DesktopDictation.Config
{
    public abstract class AConfig
    {
        public virtual string Key { get; internal set; }
        public virtual string Value { get; internal set; }
        public virtual bool IsXmlObject { get; internal set; }

        public virtual void LoadFromXml(XmlNode node)
        {
            var configNodeKey = node.SelectSingleNode ("@*[translate(local-name(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz') = 'key']");
            if (configNodeKey != null)
            {
                Key = configNodeKey.Value;
            }

            // value maybe in an element, or an attribute
            var configNodeValue = node.SelectSingleNode ("@*[translate(local-name(), 'ABCDEFGHIJKLMNOPQRSTUVWXYZ', 'abcdefghijklmnopqrstuvwxyz') = 'value']");
            if (configNodeValue != null)
            {
                Value = configNodeValue.Value;
                IsXmlObject = false;
            }
            else
            {
                Value = node.InnerXml;
                IsXmlObject = true;
            }
        }
    }
}

using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using WelreVan.VCC.Service.MessageDispatcher;

namespace WelreVan.VCC.Service
{
    /// <summary>
    /// The calling half of a service channel: sends calls to the other side's ServiceHost and reads
    /// back its answers.
    /// </summary>
    public class ProxyHost
    {
        public ProxyHost(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public T CreateProxy<T>()
        {
            return ServiceProxy<T>.Create(this);
        }

        /// <summary>
        /// Sends the call header and one JSON line per argument, and turns the reply (NULL, a type
        /// line with its JSON value, or an exception) into the return value.
        /// </summary>
        public object Call(Type returnType, Type serviceInterface, string methodName, object[] args)
        {
            var call = new ServiceCallData { InterfaceName = serviceInterface.Name, MethodName = methodName };
            var lines = new[] { JsonConvert.SerializeObject(call) }
                .Concat((args ?? new object[0]).Select(arg => JsonConvert.SerializeObject(arg, Formatting.None)));

            byte[] response = _dispatcher.Call(Dispatcher.StringToData(string.Join("\n", lines)), serviceInterface.Name + "." + methodName);
            string responseString = Dispatcher.DataToString(response);

            int newLine = responseString.IndexOf('\n');
            string label = newLine < 0 ? responseString : responseString.Substring(0, newLine);
            string json = newLine < 0 ? string.Empty : responseString.Substring(newLine + 1);

            if (label == typeof(Exception).ToString())
            {
                var info = JsonConvert.DeserializeObject<ServiceCallExceptionInfo>(json);
                throw CreateException(info);
            }

            if (label.Length == 0 || label == "NULL" || returnType == typeof(void))
            {
                return returnType.IsValueType && returnType != typeof(void) ? Activator.CreateInstance(returnType) : null;
            }

            return new JsonSerializer().Deserialize(new JsonTextReader(new StringReader(json)), returnType);
        }

        static Exception CreateException(ServiceCallExceptionInfo info)
        {
            try
            {
                if (info.ExceptionType != null && typeof(Exception).IsAssignableFrom(info.ExceptionType))
                {
                    return (Exception)Activator.CreateInstance(info.ExceptionType, info.Message);
                }
            }
            catch (Exception)
            {
                // no (string) constructor: fall back to a plain exception with the same message
            }
            return new Exception(info.Message);
        }

        Dispatcher _dispatcher;
    }
}

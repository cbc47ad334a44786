/*
 * Executes incoming remote calls against registered service objects. AddService records a service
 * under the short name of each interface it implements and caches those interfaces' methods, and
 * the handler installed on the Dispatcher decodes each request, invokes the method and encodes the
 * result. A request is UTF-8 text split on newlines: the first line is a JSON ServiceCallData
 * naming interface and method, and each further line is one JSON argument. The reply's first line
 * names the returned value's type, or NULL, followed by the value as JSON; a thrown exception is
 * sent as an Exception type line followed by a JSON ServiceCallExceptionInfo.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using log4net;
using WelreVan.VCC.Service.MessageDispatcher;

namespace WelreVan.VCC.Service
{
    /// <summary>
    /// Represents a service host. Services are registered with <see cref="AddService(object)"/> and called through the <see cref="Dispatcher"/>.
    /// </summary>
    public class ServiceHost
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public ServiceHost(Dispatcher dispatcher)
        {
            _dispatcher = dispatcher;
            // The property setter replaces any earlier handler, so only the last ServiceHost
            // created for a dispatcher receives its calls.
            _dispatcher.CallDispatch = callDispatchHandler;

            _methodCache = new MethodCache();

            // Keyed by interface Name without namespace, so two interfaces with the same short
            // name in different namespaces collide.
            _services = new Dictionary<string, object>();
        }

        /// <summary>
        /// Adds a service to the host.
        /// </summary>
        /// <param name="service"></param>
        public void AddService(object service)
        {
            Type serviceType = service.GetType();

            foreach (Type serviceInterface in serviceType.GetInterfaces())
            {
                // A second service for an interface name that is already registered is rejected
                // with an exception.
                if (_services.ContainsKey(serviceInterface.Name))
                {
                    string errorMsg = "AddService(" + serviceType.Name + "): Service " + serviceInterface.Name + " already exists.";
                    log.Error(errorMsg);
                    throw new Exception(errorMsg);
                }

                log.Info("AddService(" + serviceType.Name + "): Adding service " + serviceInterface.Name);

                _services.Add(serviceInterface.Name, service);

                foreach (var method in serviceInterface.GetMethods())
                {
                    log.Debug("AddService(" + serviceType.Name + "): Adding method " + serviceInterface.Name + "::" + method.Name);

                    // Every method of the interface, property accessors included, goes into the
                    // cache by interface and method name.
                    _methodCache.Add(serviceInterface, method.Name, method);
                }
            }
        }

        /// <summary>
        /// Removes a service.
        /// </summary>
        /// <param name="service">the service instance.</param>
        public void RemoveService(object service)
        {
            Type serviceType = service.GetType();

            foreach (Type serviceInterface in serviceType.GetInterfaces())
            {
                if (_services.ContainsKey(serviceInterface.Name))
                {
                    log.Info("RemoveService(" + serviceType.Name + "): Removing service " + serviceInterface.Name);

                    _services.Remove(serviceInterface.Name);
                }
                else
                {
                    log.Warn("RemoveService(" + serviceType.Name + "): Service " + serviceInterface.Name + " not found.");
                }

                // Cache entries are removed even when the service was not found; removal goes by
                // interface name, not by instance, so any service registered under that name is
                // dropped.
                _methodCache.Remove(serviceInterface.Name);
            }
        }

        #region private
        static readonly ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        byte[] callDispatchHandler(byte[] data)
        {
            // Only the first line is the call header; the remaining lines are the arguments in
            // order.
            string[] dataAsStrings = Dispatcher.DataToString(data).Split('\n');
            JsonSerializer serializer = new JsonSerializer();
            JsonTextReader reader = new JsonTextReader(new StringReader(dataAsStrings[0]));
            ServiceCallData call = serializer.Deserialize<ServiceCallData>(reader);

            log.Debug(string.Format("ServiceHost: Call {0}.{1}(params[{2}])", call.InterfaceName, call.MethodName, (dataAsStrings.Length - 1)));

            string responseString = null;

            try
            {
                // Any exception from method lookup, argument decoding or the service itself
                // becomes an error reply instead of reaching the dispatcher.
                responseString = callMethod(call, dataAsStrings.Skip(1).ToArray());
            }
            catch (Exception ex)
            {
                // exception processing error handling
                StringWriter writer = new StringWriter();
                // The first line is always the text of typeof(Exception), whatever was thrown; the
                // actual type goes in ExceptionType.
                writer.Write(typeof(Exception).ToString() + "\n");
                JsonTextWriter jsonWriter = new JsonTextWriter(writer);
                // If there is an inner exception, most likely it is the root cause
                if (ex.InnerException != null)
                {
                    // Only one level is unwrapped; deeper inner exceptions are not reported.
                    ex = ex.InnerException;
                }
                ServiceCallExceptionInfo info = new ServiceCallExceptionInfo();
                info.Message = ex.Message;
                info.ExceptionType = ex.GetType();
                info.StackTrace = ex.StackTrace;
                serializer.Serialize(jsonWriter, info);
                responseString = writer.GetStringBuilder().ToString();
            }

            byte[] responseData = Dispatcher.StringToData(responseString);

            // Both reply forms start with a type line ended by a newline, so this is that type
            // name, for example System.Int32 for an int result.
            var responseLabel = responseString.Substring(0, responseString.IndexOf('\n'));
            log.Debug("ServiceHost: " + call.InterfaceName + "." + call.MethodName + " Returning " + responseLabel);

            return responseData;
        }

        string callMethod(ServiceCallData call, string[] jsonParams)
        {
            MethodInvokeData methodData = _methodCache.Get(call.InterfaceName, call.MethodName);

            // Hack: InsertCorrection has take_top_danger_alert param
            if (jsonParams.Length == 1 + methodData.ParamTypes.Length &&
                call.InterfaceName == "IApplicationTextField" && call.MethodName == "InsertCorrection")
            {
                // Example: a two-parameter InsertCorrection call that arrives with three argument
                // lines, the first being "true", has that line dropped so the other two line up
                // with the parameters.
                if (jsonParams[0] == "true" || jsonParams[0] == "false")
                {
                    jsonParams = jsonParams.Skip(1).ToArray();
                }
            }

            JsonSerializer serializer = new JsonSerializer();

            var jsonParamValues = new object[methodData.ParamTypes.Length];

            // Arguments are matched by position, and lines beyond the parameter count are ignored.
            // Worked example: for (int, string) with one argument line, the int is decoded and the
            // string gets null; with no lines the int would be 0.
            for (int i = 0; i < methodData.ParamTypes.Length; i++)
            {
                Type paramType = methodData.ParamTypes[i];

                if (i < jsonParams.Length)
                {
                    JsonTextReader reader = new JsonTextReader(new StringReader(jsonParams[i]));
                    jsonParamValues[i] = serializer.Deserialize(reader, paramType);
                }
                else
                {
                    jsonParamValues[i] = paramType.IsValueType ? Activator.CreateInstance(paramType) : null;
                }
            }

            StringWriter returnWriter = new StringWriter();

            Type returnType = methodData.ReturnType;

            Object methodCallReturn = methodData.Call(_services[call.InterfaceName], jsonParamValues);

            if (methodCallReturn == null)
            {
                // A null return is sent as the NULL line with no JSON after it.
                returnWriter.Write("NULL" + "\n");
            }
            else
            {
                // The runtime type of the value is written, not the declared ReturnType, so a
                // derived object is named by its own type.
                returnWriter.Write(methodCallReturn.GetType().ToString() + "\n");
                JsonTextWriter writer = new JsonTextWriter(returnWriter);
                serializer.Serialize(writer, methodCallReturn);
            }

            return returnWriter.GetStringBuilder().ToString();
        }

        Dispatcher _dispatcher;
        MethodCache _methodCache;
        Dictionary<string, object> _services;

        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace WelreVan.VCC.Service
{
    /// <summary>
    /// What the service host needs to call one interface method.
    /// </summary>
    public class MethodInvokeData
    {
        /// <summary>
        /// The method runs through MethodInfo.Invoke, so its exceptions arrive wrapped in
        /// TargetInvocationException. ServiceHost unwraps one level.
        /// </summary>
        private readonly Fasterflect.MethodInvoker _invoker;

        public MethodInvokeData(MethodInfo method)
        {
            ParamTypes = method.GetParameters().Select(p => p.ParameterType).ToArray();
            ReturnType = method.ReturnType;
            _invoker = (target, parameters) => method.Invoke(target, parameters);
        }

        public Type[] ParamTypes { get; }

        public Type ReturnType { get; }

        public object Call(object target, object[] parameters)
        {
            return _invoker(target, parameters);
        }
    }

    /// <summary>
    /// Service methods by interface name and method name.
    /// </summary>
    public class MethodCache
    {
        /// <summary>
        /// The outer key is the interface's simple name, so same-named interfaces from different
        /// namespaces share one entry.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, MethodInvokeData>> _methods = new Dictionary<string, Dictionary<string, MethodInvokeData>>();

        public void Add(Type serviceInterface, string methodName, MethodInfo method)
        {
            lock (_methods)
            {
                if (!_methods.TryGetValue(serviceInterface.Name, out var methods))
                {
                    methods = new Dictionary<string, MethodInvokeData>();
                    _methods.Add(serviceInterface.Name, methods);
                }
                // Overloads share a name, so only the last one added can be called.
                methods[methodName] = new MethodInvokeData(method);
            }
        }

        public void Remove(string interfaceName)
        {
            lock (_methods)
            {
                _methods.Remove(interfaceName);
            }
        }

        public MethodInvokeData Get(string interfaceName, string methodName)
        {
            lock (_methods)
            {
                if (_methods.TryGetValue(interfaceName, out var methods) && methods.TryGetValue(methodName, out var data))
                {
                    return data;
                }
            }
            // Both an unknown interface name and an unknown method name end up here.
            throw new MissingMethodException(interfaceName, methodName);
        }
    }
}

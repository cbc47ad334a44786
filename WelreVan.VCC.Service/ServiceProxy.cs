using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace WelreVan.VCC.Service
{
    /// <summary>
    /// A proxy class.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ServiceProxy<T> : System.Reflection.DispatchProxy
    {
        Dictionary<string, object> _localPropValues = new Dictionary<string, object>();
        HashSet<string> _proxyMethods = new HashSet<string>();

        /// <summary>
        /// The proxy instance factory. Call this to instantiate a new proxy.
        /// </summary>
        /// <param name="proxyHost">the proxy host</param>
        /// <returns>the proxy instance cast to <c>T</c>.</returns>
        public static T Create(ProxyHost proxyHost)
        {
            // DispatchProxy builds the instance without constructor arguments, so the host is
            // attached right after.
            object proxy = Create<T, ServiceProxy<T>>();
            ((ServiceProxy<T>)proxy).SetProxyHost(proxyHost);
            return (T)proxy;
        }

        void SetProxyHost(ProxyHost proxyHost)
        {
            _proxyHost = proxyHost;

            // get T properties
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(typeof(T));
            for (int i = 0; i < props.Count; i++)
            {
                PropertyDescriptor prop = props[i];

                // DefaultValue properties start with their default and are served locally.
                // CacheValue properties start as null and are filled by the first remote get. Any
                // other property always goes to the remote side.
                var dvAttr = prop.Attributes[typeof(DefaultValueAttribute)] as DefaultValueAttribute;
                if (dvAttr != null)
                {
                    _localPropValues.Add(prop.Name, dvAttr.Value);
                }
                else if (prop.Attributes[typeof(CacheValueAttribute)] is CacheValueAttribute)
                {
                    _localPropValues.Add(prop.Name, null);
                }
            }

            // cache T methods
            typeof(T).GetMethods().Concat(typeof(T).GetInterfaces().SelectMany(i => i.GetMethods())).ToList().ForEach(method =>
            {
                _proxyMethods.Add(method.Name);
            });
        }

        /// <summary>
        /// Implementation defined. Just overriding it means we can call stuff via our various mechanisms.
        /// </summary>
        /// <param name="method">the invoked method.</param>
        /// <param name="args">the method parameters.</param>
        /// <returns>return from the invocation.</returns>
        protected override object Invoke(MethodInfo method, object[] args)
        {
            object retVal = null;

            try
            {
                // Decide how we're going to call this method based on what we've been told.
                Type returnType = method.ReturnType;

                if (_proxyMethods.Contains(method.Name) == false)
                {
                    retVal = method.Invoke(this, args);
                }

                string propName = string.Empty;
                if (retVal == null)
                {
                    if (method.IsSpecialName)
                    {
                        // Check for property call.
                        if (method.Name.StartsWith("get_"))
                        {
                            propName = method.Name.Substring(4, method.Name.Length - 4);
                            // A null stored value counts as a miss and falls through to the remote
                            // call.
                            _localPropValues.TryGetValue(propName, out retVal);
                        }
                        else if (method.Name.StartsWith("set_") && args.Length == 1)
                        {
                            propName = method.Name.Substring(4, method.Name.Length - 4);
                            if (_localPropValues.ContainsKey(propName))
                            {
                                // The new value is kept locally. Since this branch leaves the
                                // return value null, the set is still forwarded below.
                                _localPropValues[propName] = args[0];
                            }
                        }
                    }
                }

                if (retVal == null)
                {
                    // Reached for every call that produced no local value, setters included.
                    retVal = _proxyHost.Call(returnType, method.DeclaringType, method.Name, args);

                    if (method.Name.StartsWith("get_"))
                    {
                        if (_localPropValues.ContainsKey(propName))
                        {
                            // Caches the remote result for later gets of local properties. A null
                            // result is fetched again next time.
                            _localPropValues[propName] = retVal;
                        }
                    }
                }

                return retVal;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets a string representation.
        /// </summary>
        /// <returns>a string representation.</returns>
        public override string ToString()
        {
            return "ServiceProxy<" + typeof(T).Name + ">";
        }

        #region private
        private ProxyHost _proxyHost;
        #endregion
    }
}

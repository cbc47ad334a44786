using System;
using System.Collections.Generic;
using System.Reflection;

namespace SelsaLia.Tests
{
    /// <summary>
    /// Stands in for a host or engine interface in a test: records each call and answers with what
    /// the test set for that member, else the type's default.
    /// </summary>
    public class Fake : DispatchProxy
    {
        public readonly Dictionary<string, Func<object[], object>> Answers = new Dictionary<string, Func<object[], object>>();
        public readonly List<(string Name, object[] Args)> Calls = new List<(string, object[])>();

        public static T Create<T>(out Fake fake)
        {
            T proxy = DispatchProxy.Create<T, Fake>();
            fake = (Fake)(object)proxy;
            return proxy;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            lock (Calls)
            {
                Calls.Add((method.Name, args));
            }
            if (Answers.TryGetValue(method.Name, out var answer))
            {
                return answer(args);
            }
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }
}

/*
 * Provides simple test services for exercising a channel: Context carries four strings,
 * EventsServiceTest logs each ping it receives, and ServiceTest offers an increment, a string
 * echo, a call that can throw, a context supplied by whoever handles ContextNeededEvent, and two
 * settable integers.
 */
using System;
using System.Reflection;
using log4net;
using WelreVan.VCC.Channels;

namespace WelreVan.VCC.Service.ChannelServiceTest
{
    public class Context
    {
        public string Left;
        public string Right;
        public string Selected;
        public string Selectable;

        /// <summary>
        /// Every field starts as an empty string rather than null.
        /// </summary>
        public Context()
          : this(string.Empty, string.Empty, string.Empty, string.Empty)
        { }

        public Context(string left, string right, string selected, string selectable)
        {
            Left = left;
            Right = right;
            Selected = selected;
            Selectable = selectable;
        }
    }

    public class EventsServiceTest : IEventsTest
    {
        static readonly ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public EventsServiceTest()
        {
        }

        public void PingEvent(string msg)
        {
            log.Info("PingEvent Received: " + msg);
        }
    }

    public class ServiceTest : IServiceTest
    {
        static readonly ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public delegate Context ContextNeededEventHandler();
        public event ContextNeededEventHandler ContextNeededEvent;

        public int AddOne(int value)
        {
            log.Debug("AddOne: " + value);
            return value + 1;
        }

        public string Talk(string msg)
        {
            log.Debug("Talk: " + msg);
            char[] arr = msg.ToCharArray();
            Array.Reverse(arr);
            return "You said: " + msg + "\\ I say: " + new string(arr);
        }

        public void DoNothing()
        {
        }

        public bool ThrowOrReturn(bool throwException)
        {
            if (throwException)
            {
                // Throws only when asked to; otherwise the result is always true.
                throw new ServiceTestException("Foo!");
            }
            else
            {
                return true;
            }
        }

        public Context GetContext()
        {
            // With no subscriber the result is null; with several, invoking the multicast delegate
            // returns the value from the last subscriber called.
            if (ContextNeededEvent != null)
            {
                return ContextNeededEvent.Invoke();
            }

            return null;
        }

        public int TestDefaultValue
        {
            get; set;
        }

        public int TestCacheValue
        {
            // Starts at 99, while TestDefaultValue starts at the int default of 0.
            get; set;
        } = 99;
    }
}

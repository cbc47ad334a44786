using System;
using System.Collections.Generic;
using System.Reflection;
using Interop.AnyModalCaptureCLR;
using log4net;

namespace ResourceManagement
{
    /// <summary>
    /// Holds the current CommonResourcesBundle and hands it to subscribers. The sign-in code
    /// publishes a new bundle with SetBundle whenever the user's recognizer, user manager or
    /// settings change; before that the bundle holds nothing.
    /// </summary>
    public class CommonResourceProvider
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly object _lock = new object();
        private readonly List<ICommonResourceSubscriber> _subscribers = new List<ICommonResourceSubscriber>();
        private CommonResourcesBundle _bundle = new CommonResourcesBundle(null, null, null);

        public static CommonResourceProvider Instance { get; } = new CommonResourceProvider();

        public static IAsyncRecognizer CurrentRecognizer => Instance.GetBundle().AsyncRecognizer;

        public static IUserManager CurrentUserManager => Instance.GetBundle().UserManager;

        public static IUserSettings CurrentUserSettings => Instance.GetBundle().UserSettings;

        private CommonResourceProvider() { }

        /// <summary>
        /// Never null.
        /// </summary>
        public CommonResourcesBundle GetBundle()
        {
            lock (_lock)
            {
                return _bundle;
            }
        }

        /// <summary>
        /// The subscriber gets the current bundle at once, and later bundles whenever one of its
        /// desired resources changes.
        /// </summary>
        public void Subscribe(ICommonResourceSubscriber subscriber)
        {
            CommonResourcesBundle bundle;
            lock (_lock)
            {
                if (!_subscribers.Contains(subscriber))
                {
                    _subscribers.Add(subscriber);
                }
                bundle = _bundle;
            }
            Notify(subscriber, bundle);
        }

        public void Unsubscribe(ICommonResourceSubscriber subscriber)
        {
            lock (_lock)
            {
                _subscribers.Remove(subscriber);
            }
        }

        /// <summary>
        /// Makes bundle the current one and passes it to each subscriber that desires a resource
        /// that differs from the previous bundle's.
        /// </summary>
        public void SetBundle(CommonResourcesBundle bundle)
        {
            CommonResources changed = 0;
            List<ICommonResourceSubscriber> subscribers;
            lock (_lock)
            {
                if (bundle.AsyncRecognizer != _bundle.AsyncRecognizer) { changed |= CommonResources.AsyncRecognizer; }
                if (bundle.UserManager != _bundle.UserManager) { changed |= CommonResources.UserManager; }
                if (bundle.UserSettings != _bundle.UserSettings) { changed |= CommonResources.UserSettings; }
                _bundle = bundle;
                subscribers = new List<ICommonResourceSubscriber>(_subscribers);
            }

            foreach (var subscriber in subscribers)
            {
                if ((subscriber.DesiredResources & changed) != 0)
                {
                    Notify(subscriber, bundle);
                }
            }
        }

        private static void Notify(ICommonResourceSubscriber subscriber, CommonResourcesBundle bundle)
        {
            // One failing subscriber must not keep the others from getting the bundle.
            try
            {
                subscriber.UpdateCommonResources(bundle);
            }
            catch (Exception ex)
            {
                _log.Error($"{subscriber.GetType()} failed to take the common resources", ex);
            }
        }
    }
}

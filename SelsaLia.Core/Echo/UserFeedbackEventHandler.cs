/*
 * Callback signature passing string key and value pairs as feedback data.
 */
using System.Collections.Generic;

namespace SelsaLia.Core.Echo
{
    public delegate void UserFeedbackEventHandler (IDictionary<string, string> data);
}

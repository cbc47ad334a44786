using System;
using System.IO;
using System.Reflection;
using log4net;
using WelreVan.VCC.Channels;
using WelreVan.VCC.Channels.Runtime;
using WelreVan.VCC.Service.MessageDispatcher;

namespace WelreVan.VCC.Service
{
    /// <summary>
    /// An internal implementation of IServiceChannel.
    /// </summary>
    public class ServiceChannel : IServiceChannel
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="commChannel">a <c>CommunicationChannel</c></param>
        /// <param name="resultTimeout">result timeout in milliseconds</param> 
        /// <param name="respondTimeout">respond timeout in milliseconds</param> 
        public ServiceChannel(ICommunicationChannel commChannel, int resultTimeout, int respondTimeout)
        {
            // The dispatcher is created first because both hosts attach to it. The service host
            // takes over its call handler.
            CommunicationChannel = commChannel;

            dispatcher_ = new Dispatcher();
            dispatcher_.ChannelDisconnected += new System.EventHandler<ChannelDisconnectedEventArgs>(
                this.dispatcher__ChannelDisconnected);

            proxyHost_ = new ProxyHost(dispatcher_);

            serviceHost_ = new ServiceHost(dispatcher_);

            // Kept until OpenChannel, which hands them to the dispatcher. A result timeout of 0
            // makes calls return null without waiting. A respond timeout of 0 turns off the
            // late-call checks on the serving side.
            resultTimeout_ = resultTimeout;
            respondTimeout_ = respondTimeout;
        }

        /// <summary>
        /// Occurs when the channel will no longer serialize messages.
        /// </summary>
        /// <remarks>
        /// Connection can be lost because:
        /// (1) The socket was close on the other side
        /// (2) The ethernet simulation for this channel failed for some reason
        /// (3) For unknown reasons. Perhaps the message contained some imbedded ascii or binary control characters.
        /// </remarks>
        public event EventHandler<ChannelDisconnectedEventArgs> ChannelDisconnected;

        /// <summary>
        /// Gets or sets whether the channel is open.
        /// </summary>
        public bool ChannelOpened { get; private set; }

        /// <summary>
        /// Gets the communication channel.
        /// </summary>
        public ICommunicationChannel CommunicationChannel { get; private set; }

        /// <summary>
        /// @see IServiceChannel.CreateProxy
        /// </summary>
        public T CreateProxy<T>()
        {
            return proxyHost_.CreateProxy<T>();
        }

        /// <summary>
        /// @see IServiceChannel.AddService
        /// </summary>
        public void AddService(object service)
        {
            serviceHost_.AddService(service);
        }

        /// <summary>
        /// @see IServiceChannel.RemoveService
        /// </summary>
        public void RemoveService(object service)
        {
            serviceHost_.RemoveService(service);
        }

        /// <summary>
        /// Low level interface to send raw data.
        /// </summary>
        /// <param name="data">the raw data</param>
        public void SendBytes(byte[] data)
        {
            dispatcher_.SendBytes(data);
        }

        /// <summary>
        /// @see IServiceChannel.OpenChannel
        /// </summary>
        public void OpenChannel()
        {
            // Opening twice does nothing. After a disconnect or CloseChannel the flag is false, so
            // the channel can be opened again.
            if (ChannelOpened)
            {
                return;
            }

            log.Debug("OpenChannel called [" + CommunicationChannel?.ID + "](" + CommunicationChannel?.Name + ")");

            if (CommunicationChannel?.IsReady == false)
            {
                // A null status is reported as Disposed.
                throw new IOException("Can't open Channel[" + CommunicationChannel?.ID + "](" + CommunicationChannel?.Name + "): Status is " + (CommunicationChannel?.Status ?? "Disposed"));
            }

            // The flag follows whether the runtime actually started. A failed start leaves it
            // false and throws below.
            ChannelOpened = dispatcher_.Start(CommunicationChannel, resultTimeout_, respondTimeout_);

            if (!ChannelOpened)
            {
                throw new IOException("Can't open Channel[" + CommunicationChannel?.ID + "](" + CommunicationChannel?.Name + "): Status is " + CommunicationChannel?.Status);
            }
        }

        /// <summary>
        /// @see IServiceChannel.CloseChannel
        /// </summary>
        public void CloseChannel()
        {
            if (ChannelOpened)
            {
                // Stop(true) also shuts down the runtime and cancels every call still waiting for
                // a reply.
                ChannelOpened = false;
                dispatcher_.Stop(true);
            }
        }

        #region private

        static readonly ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        void dispatcher__ChannelDisconnected(object sender, ChannelDisconnectedEventArgs e)
        {
            // Cleared first so subscribers see the channel as closed and may reopen it. The sender
            // passed on is the dispatcher.
            ChannelOpened = false;
            ChannelDisconnected?.Invoke(sender, e);
        }

        Dispatcher dispatcher_;
        int resultTimeout_;     // in msec // 0 if no result wanted
        int respondTimeout_;    // in msec - timeout for call respones.

        ProxyHost proxyHost_;
        ServiceHost serviceHost_;
        #endregion
    }
}

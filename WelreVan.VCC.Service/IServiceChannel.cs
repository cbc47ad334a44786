/*
 * Defines a channel contract for creating typed proxies, adding and removing service objects,
 * sending raw bytes, and opening or closing the link, with an event for disconnects. Two
 * serializable records name a called interface and method, or describe an exception.
 */
using System;
using WelreVan.VCC.Channels;
using WelreVan.VCC.Channels.Runtime;

namespace WelreVan.VCC.Service
{
  public interface IServiceChannel
  {
    T CreateProxy<T>();

    void AddService(object service);
    void RemoveService(object service);


    void SendBytes(byte[] data);

    bool ChannelOpened { get; }
    ICommunicationChannel CommunicationChannel { get; }

    void OpenChannel();
    void CloseChannel();

    event EventHandler<ChannelDisconnectedEventArgs> ChannelDisconnected;
  }

  /// <summary>
  /// Marked Serializable so that serializers which honour the attribute accept this struct.
  /// </summary>
  [Serializable]
  internal struct ServiceCallData
  {
    public string InterfaceName;
    public string MethodName;
  }

  [Serializable]
  internal struct ServiceCallExceptionInfo
  {
    public string Message;
    public Type ExceptionType;
    public string StackTrace;
  }
}

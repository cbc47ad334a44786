/*
 * Exception type that carries only a message, passed straight to the base Exception.
 */
using System;

namespace WelreVan.VCC.Service.ChannelServiceTest
{
  public class ServiceTestException : Exception
  {
    public ServiceTestException(string msg) : base(msg)
    {
    }
  }
}

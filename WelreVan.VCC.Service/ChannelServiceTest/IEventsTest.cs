/*
 * Declares a one-method contract that receives a string message and returns nothing, so
 * implementers can't send a result back through this call.
 */
using System.Runtime.ExceptionServices;
using System.Reflection.Emit;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.CompilerServices;
using WelreVan.VCC.Channels;
using WelreVan.VCC.Channels.Runtime;
using WelreVan.VCC.ChannelsTest;
using WelreVan.VCC.Service;
using Newtonsoft.Json;


namespace WelreVan.VCC.Service.ChannelServiceTest
{
  public interface IEventsTest
  {
    void PingEvent(string msg);
  }
}

/*
 * Declares a contract mixing several call shapes: int and string round trips, a void call, a bool
 * flag, a Context result, and two int properties marked with attributes.
 */
using System.Runtime.ExceptionServices;
using System.Reflection.Emit;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using WelreVan.VCC.Channels;
using WelreVan.VCC.Channels.Runtime;
using WelreVan.VCC.ChannelsTest;
using WelreVan.VCC.Service;
using Newtonsoft.Json;

namespace WelreVan.VCC.Service.ChannelServiceTest
{
  public interface IServiceTest
  {
    int AddOne(int value);

    string Talk(string msg);

    void DoNothing();

    bool ThrowOrReturn(bool throwException);

    Context GetContext();

    /// <summary>
    /// DefaultValueAttribute only records 42 as metadata; it doesn't assign that value to the
    /// property by itself.
    /// </summary>
    [DefaultValue(42)]
    int TestDefaultValue { get; set; }

    [CacheValue] 
    int TestCacheValue { get; set; }
  }

}

using System.Reflection;
using log4net;

namespace WelreVan.VCC.Channels
{
    /// <summary>
    /// A VDClient on the Sso virtual channel. Only the channel selector, the logger and Name differ
    /// from the base.
    /// </summary>
    public  class SsoVDClient:VDClient
    {
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static string _name = MethodBase.GetCurrentMethod().DeclaringType.Name;

        protected override ILog _log   
        {
            get
            {
                return _logger;
            }
        }

        protected override int _channelEnum   {
            get { return (int)VdmClientEntryWrapper.ChannelEnum.SsoWelreVanVirtualChannel; }
         
        }

        public  SsoVDClient(uint procId):base(procId)
        {
        }

        public override string Name 
        {
            get
            {
                return _name;
            }

        }

    }
}

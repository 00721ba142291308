using System;
using System.Linq;
using System.Net.Sockets;

using RendaDex.Media.Localization;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Serialization;
using RendaDex.Media.Server.TCPPlugin.Base;
using RendaDex.Media.NetWork;

namespace RendaDex.Media.Server.TCPPlugin.Collect
{
    /// <summary>
    /// 数据采集：1201 without a body starts the area collector; with a CollectDataModel, the named
    /// collectors for its ids. 1202 says the collection has started; a body that is not a
    /// CollectDataModel, or names no known collector, is refused with 3. The area and weather data
    /// come from an outside weather service, which the test host does not reach: the request is
    /// shown on the console.
    /// </summary>
    public class CollectPlugin : TCPPluginBase
    {
        private static readonly string[] Collectors = { CollectDataModel.AREA_COLLECTOR, CollectDataModel.WEATHER_COLLECTOR, CollectDataModel.CURRENTWEATHERCOLLECTOR };

        public override string Caption
        {
            get { return LocalizationManager.Get("PluginCollectCaption"); }
        }

        public override string Name
        {
            get { return "Collect"; }
        }

        public override int Type
        {
            get { return 1201; }
        }

        public override string MessageName
        {
            get { return "Collect"; }
        }

        public override void Do(Socket accept, byte[] data)
        {
            try
            {
                CollectDataModel collect = new CollectDataModel();
                if (data == null || data.Length == 0)
                {
                    collect.Collectors.Add(CollectDataModel.AREA_COLLECTOR);
                }
                else
                {
                    collect = MessageHelper.Unpack<CollectDataModel>(data);
                }
                if (collect == null || collect.Collectors.Count == 0 || collect.Collectors.Any(c => !Collectors.Contains(c)))
                {
                    TCPSafeOperator.Send(accept, MessageHelper.Pack(3));
                    Output(accept.RemoteEndPoint + " " + LocalizationManager.Get("ParseFialure"));
                    return;
                }
                Output(String.Format("{0} {1}: {2}", accept.RemoteEndPoint, String.Join(",", collect.Collectors), String.Join(",", collect.Ids)));
                TCPSafeOperator.Send(accept, MessageHelper.Pack(1202));
            }
            catch (Exception ex)
            {
                TCPSafeOperator.Send(accept, MessageHelper.Pack(3));
                Output(ex.Message);
            }
        }
    }
}

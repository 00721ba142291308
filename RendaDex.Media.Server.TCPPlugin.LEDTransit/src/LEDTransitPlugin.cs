/*
 * Each request is unpacked and checked, then mapped by its transit type to one key and the value
 * to keep for that screen. The value is the request's Content unless the type fixes it. The pair
 * is written into a table in memory that lasts as long as the process, and the reply goes back on
 * the same socket. Connections are served on their own threads, so every access to the shared
 * table is under its lock. Reply builds each response from the request's own To and TransitType,
 * so the caller can match it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using RendaDex.Media.Localization;
using RendaDex.Media.Model.DB;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Serialization;
using RendaDex.Media.NetWork;

namespace RendaDex.Media.Server.TCPPlugin.LEDTransit
{
    /// <summary>
    /// 1301 LED transit: a command of the web for an LED screen (To: its device id, TransitType:
    /// 2001-2009, Data: the screen's LEDModel, Content: text, program xml or settings). The screens
    /// are devices not reached here: the server keeps each one's last power, time, timer power,
    /// text, program and settings, and answers 1302 with a TransitResponseModel (Remark: the
    /// message; for 2007 OpenConnection, which finds a screen at its ip, Data: the screen). A
    /// request it cannot carry out gets 303 with the reason in Remark.
    /// </summary>
    public class LEDTransitPlugin : RendaDex.Media.Server.TCPPlugin.Base.TCPPluginBase
    {
        /// <summary>
        /// Maps a device id to that screen's last value per key. Entries are never removed, and a
        /// later command with the same key overwrites the earlier value.
        /// </summary>
        private static readonly Dictionary<string, Dictionary<string, string>> Screens = new Dictionary<string, Dictionary<string, string>>();

        public override string Caption
        {
            get { return LocalizationManager.Get("LEDTransit"); }
        }

        public override string Name
        {
            get { return "LEDTransit"; }
        }

        public override int Type
        {
            get { return 1301; }
        }

        public override string MessageName
        {
            get { return "LEDTransitAsynRequest"; }
        }

        public override void Do(Socket accept, byte[] data)
        {
            // Declared outside the try so the catch can still echo To and TransitType if unpacking
            // got that far.
            TransitRequestModel request = null;
            try
            {
                request = MessageHelper.Unpack<TransitRequestModel>(data);
                // Data is optional; without it led stays null, and only 2006, 2007 and 2008 read
                // it.
                LEDModel led = request.Data == null ? null : ObjectHelper.DeserializeObject<LEDModel>(request.Data);
                this.Output(string.Format("{0} {1} -> {2}", accept.RemoteEndPoint, request.TransitType, request.To));
                // A screen being found (2007) has no device id yet.
                if (string.IsNullOrEmpty(request.To) && request.TransitType != 2007)
                {
                    Reply(accept, 303, request, "no led", null);
                    return;
                }
                string key = null, value = request.Content;
                switch (request.TransitType)
                {
                    case 2001: key = "settings"; break;
                    case 2002: key = "program"; break;
                    case 2003: key = "power"; value = "off"; break;
                    case 2004: key = "power"; value = "on"; break;
                    // Stores the server's own local time at the moment of the request, not the
                    // request's content.
                    case 2005: key = "time"; value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"); break;
                    // Null when no LEDModel was sent, and stored as null.
                    case 2006: key = "autopower"; value = led == null ? null : led.GetAttributeValueByName("autopower"); break;
                    case 2007:
                    case 2008:
                        if (led == null || string.IsNullOrEmpty(led.GetAttributeValueByName("ip")))
                        {
                            Reply(accept, 303, request, "led has no ip", null);
                            return;
                        }
                        // 2007 only confirms the screen and echoes its data back; nothing is
                        // stored, so a screen without a device id still gets an answer.
                        if (request.TransitType == 2007)
                        {
                            Reply(accept, 1302, request, "ok", request.Data);
                            return;
                        }
                        key = "debug";
                        value = led.GetAttributeValueByName("ip");
                        break;
                    case 2009: key = "text"; break;
                    default:
                        Reply(accept, 303, request, "not supported", null);
                        return;
                }
                lock (Screens)
                {
                    Dictionary<string, string> screen;
                    // The first command for a device id creates its table.
                    if (!Screens.TryGetValue(request.To, out screen)) Screens[request.To] = screen = new Dictionary<string, string>();
                    screen[key] = value;
                    this.Output(request.To + ": " + string.Join("; ", screen.Select(p => p.Key + "=" + p.Value)));
                }
                Reply(accept, 1302, request, "ok", null);
            }
            catch (Exception ex)
            {
                this.Output(ex.Message);
                // If unpacking itself failed, a new empty request gives the reply default To and
                // TransitType values.
                Reply(accept, 303, request ?? new TransitRequestModel(), ex.Message, null);
            }
        }

        private static void Reply(Socket accept, int type, TransitRequestModel request, string remark, byte[] data)
        {
            TransitResponseModel response = new TransitResponseModel();
            response.To = request.To;
            response.TransitType = request.TransitType;
            // Flag is 1 only on the 1302 success reply; every 303 carries 0.
            response.Flag = type == 1302 ? 1 : 0;
            response.Remark = remark;
            response.Data = data;
            TCPSafeOperator.Send(accept, MessageHelper.Pack(type, response));
        }
    }
}

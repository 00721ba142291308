/*
 * Relays a client's transit request (301) to a terminal by way of PluginCore and blocks the
 * calling thread until the terminal's answer shows up in the shared PluginCore.Answers store or
 * the wait runs out. Answers are matched by the key To|TransitType, so the plugin clears that key
 * before sending and again after taking the answer. The loop polls every 100 ms and sends the
 * keep-alive 5 at most once per whole second elapsed.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;
using RendaDex.Media.Constant;
using RendaDex.Media.Localization;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.NetWork;
using RendaDex.Media.Serialization;
using RendaDex.Media.Server.TCPPlugin.Base;

namespace RendaDex.Media.Server.TCPPlugin.TransitAsyn
{
    /// <summary>
    /// The synchronous transit (301): sends the request to its terminal by UDP and hands the
    /// terminal's answer back to the client. A terminal the server has no endpoint of gets 3
    /// (offline) at once; while the answer is awaited the client gets 5 every second, then 302 with
    /// the answer, or 303 and 2 (failed) when none came within the request's ExpiredSeconds.
    /// </summary>
    public class TransitPlugin : TCPPluginBase
    {
        public override string Caption
        {
            get { return LocalizationManager.Get("Transit"); }
        }

        public override string Name
        {
            get { return "RequestTransit"; }
        }

        public override int Type
        {
            get { return 301; }
        }

        public override string MessageName
        {
            get { return "RequestTransit"; }
        }

        public override void Do(Socket accept, byte[] data)
        {
            try
            {
                TransitRequestModel item = MessageHelper.Unpack<TransitRequestModel>(data);
                // A body that does not unpack, or that names no target terminal, gets 7, and
                // nothing goes on to a terminal.
                if (item == null || string.IsNullOrEmpty(item.To))
                {
                    TCPSafeOperator.Send(accept, MessageHelper.Pack(7));
                    Output(accept.RemoteEndPoint + " " + LocalizationManager.Get("ParseFialure"));
                    return;
                }

                // Key of the answer slot; e.g. To "B12" and TransitType 4 give "B12|4". Removing
                // it before sending keeps an answer left over from an earlier request of the same
                // kind from being taken for this one.
                string key = item.To + "|" + item.TransitType;
                PluginCore.Answers.RemoveByKey(key);
                if (!PluginCore.SendToTerminal(item))
                {
                    Output(string.Format("TransitType={0} to={1}: offline", item.TransitType, item.To));
                    TCPSafeOperator.Send(accept, MessageHelper.Pack(3));
                    return;
                }
                Output(string.Format("TransitType={0} to={1}: sent", item.TransitType, item.To));

                // A zero or negative ExpiredSeconds falls back to a 60-second wait.
                int seconds = item.ExpiredSeconds > 0 ? item.ExpiredSeconds : 60;
                Stopwatch watch = Stopwatch.StartNew();
                long waited = 0;
                while (watch.Elapsed.TotalSeconds < seconds)
                {
                    TransitResponseModel answer = PluginCore.Answers.GetByKey(key);
                    if (answer != null)
                    {
                        PluginCore.Answers.RemoveByKey(key);
                        TCPSafeOperator.Send(accept, MessageHelper.Pack(302, answer));
                        Output(string.Format("TransitType={0} to={1}: answered, Flag={2}", item.TransitType, item.To, answer.Flag));
                        return;
                    }
                    // Whole seconds elapsed, compared with the last second a keep-alive went out.
                    // E.g. at 2350 ms this is 2; if waited is 1, one 5 is sent and waited becomes
                    // 2, and the later polls within that second send none.
                    if (watch.ElapsedMilliseconds / 1000 > waited)
                    {
                        waited = watch.ElapsedMilliseconds / 1000;
                        TCPSafeOperator.Send(accept, MessageHelper.Pack(5));
                    }
                    Thread.Sleep(100);
                }
                Output(string.Format("TransitType={0} to={1}: no answer", item.TransitType, item.To));
                TCPSafeOperator.Send(accept, MessageHelper.Pack(303));
                TCPSafeOperator.Send(accept, MessageHelper.Pack(2));
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Server", ex);
                TCPSafeOperator.Send(accept, MessageHelper.Pack(3));
                Output(ex.Message);
            }
        }
    }
}

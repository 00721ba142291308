// Stand-in for the outside hospital positioning system's Thrift service (ThriftCommon): the
// client the web's WmPlayerThirdPartyResponder calls (GetInstantServer), and a small server that
// answers it from data its host hands in. Written from the caller, on Apache Thrift 0.25.0.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Thrift;
using Thrift.Protocol;
using Thrift.Protocol.Entities;
using Thrift.Protocol.Utilities;
using Thrift.Transport.Server;

namespace ThriftCommon.ThriftCase
{
    /// <summary>Client of the service's one call: GetInstantServer(1: string, 2: string) returns string.</summary>
    public class Client
    {
        private readonly TProtocol protocol;
        private int seqId;

        public Client(TProtocol protocol)
        {
            this.protocol = protocol;
        }

        public string GetInstantServer(string key, string jsonParams)
        {
            return GetInstantServerAsync(key, jsonParams, CancellationToken.None).GetAwaiter().GetResult();
        }

        private async Task<string> GetInstantServerAsync(string key, string jsonParams, CancellationToken ct)
        {
            await protocol.WriteMessageBeginAsync(new TMessage("GetInstantServer", TMessageType.Call, ++seqId), ct);
            await Wire.WriteStrings(protocol, ct, key, jsonParams);
            await protocol.WriteMessageEndAsync(ct);
            await protocol.Transport.FlushAsync(ct);
            TMessage msg = await protocol.ReadMessageBeginAsync(ct);
            if (msg.Type == TMessageType.Exception)
            {
                TApplicationException ex = await TApplicationException.ReadAsync(protocol, ct);
                await protocol.ReadMessageEndAsync(ct);
                throw ex;
            }
            Dictionary<short, string> result = await Wire.ReadStrings(protocol, ct);
            await protocol.ReadMessageEndAsync(ct);
            string success;
            if (result.TryGetValue(0, out success))
                return success;
            throw new TApplicationException(TApplicationException.ExceptionType.MissingResult, "GetInstantServer failed: unknown result");
        }
    }

    /// <summary>
    /// The positioning system's server: answers GetInstantServer with {"first":true,"second":{..}},
    /// "second" being the record handed in for the request's inHospitalId (an empty object when none).
    /// </summary>
    public class InstantServer : IDisposable
    {
        private readonly TServerSocketTransport listener;
        private readonly Func<string, JObject> records;
        private readonly CancellationTokenSource stop = new CancellationTokenSource();

        public InstantServer(int port, Func<string, JObject> records)
        {
            this.records = records;
            listener = new TServerSocketTransport(port, new TConfiguration());
            listener.Listen();
            Task.Run(() => Serve());
        }

        /// <summary>
        /// Each connection gets one call read and one reply and is then closed, whereas a Thrift
        /// server keeps serving calls on a connection until the client closes it.
        /// </summary>
        private async Task Serve()
        {
            while (!stop.IsCancellationRequested)
            {
                Thrift.Transport.TTransport client;
                try { client = await listener.AcceptAsync(stop.Token); }
                catch { return; }
                // A call that fails here gets no reply, only a closed connection, where a Thrift
                // processor would answer with a TApplicationException; the method name is never
                // checked, unlike a processor, which refuses an unknown one with UnknownMethod.
                try
                {
                    TBinaryProtocol protocol = new TBinaryProtocol(client);
                    TMessage msg = await protocol.ReadMessageBeginAsync(stop.Token);
                    Dictionary<short, string> args = await Wire.ReadStrings(protocol, stop.Token);
                    await protocol.ReadMessageEndAsync(stop.Token);
                    string jsonParams;
                    args.TryGetValue(2, out jsonParams);
                    await protocol.WriteMessageBeginAsync(new TMessage(msg.Name, TMessageType.Reply, msg.SeqID), stop.Token);
                    await Wire.WriteStrings(protocol, stop.Token, Answer(jsonParams));
                    await protocol.WriteMessageEndAsync(stop.Token);
                    await protocol.Transport.FlushAsync(stop.Token);
                }
                catch (Exception) { }
                finally { client.Close(); }
            }
        }

        private string Answer(string jsonParams)
        {
            string inHospitalId = null;
            foreach (JToken row in JArray.Parse(jsonParams ?? "[]"))
                if ((string)row["param"] == "inHospitalId")
                    inHospitalId = (string)row["value"];
            JObject answer = new JObject();
            answer["first"] = true;
            answer["second"] = records(inHospitalId) ?? new JObject();
            return answer.ToString();
        }

        public void Dispose()
        {
            stop.Cancel();
            listener.Close();
        }
    }

    /// <summary>Thrift structs of string fields: a call's arguments (ids 1..n) and its result (id 0).</summary>
    internal static class Wire
    {
        internal static async Task WriteStrings(TProtocol p, CancellationToken ct, params string[] values)
        {
            await p.WriteStructBeginAsync(new TStruct("args"), ct);
            short id = (short)(values.Length == 1 ? 0 : 1);
            foreach (string value in values)
            {
                if (value != null)
                {
                    await p.WriteFieldBeginAsync(new TField("f" + id, TType.String, id), ct);
                    await p.WriteStringAsync(value, ct);
                    await p.WriteFieldEndAsync(ct);
                }
                id++;
            }
            await p.WriteFieldStopAsync(ct);
            await p.WriteStructEndAsync(ct);
        }

        internal static async Task<Dictionary<short, string>> ReadStrings(TProtocol p, CancellationToken ct)
        {
            Dictionary<short, string> fields = new Dictionary<short, string>();
            await p.ReadStructBeginAsync(ct);
            while (true)
            {
                TField field = await p.ReadFieldBeginAsync(ct);
                if (field.Type == TType.Stop) break;
                if (field.Type == TType.String) fields[field.ID] = await p.ReadStringAsync(ct);
                else await TProtocolUtil.SkipAsync(p, field.Type, ct);
                await p.ReadFieldEndAsync(ct);
            }
            await p.ReadStructEndAsync(ct);
            return fields;
        }
    }
}

namespace Thrift.Transport
{
    /// <summary>
    /// The blocking socket transport and Open() of the older Thrift C# library that the web names;
    /// Apache Thrift 0.25.0 (the served version) has only their asynchronous forms.
    /// </summary>
    public class TSocket : Client.TSocketTransport
    {
        public TSocket(string host, int port) : base(host, port, new TConfiguration())
        {
        }
    }

    public static class TTransportOpen
    {
        /// <summary>
        /// Opens only a closed transport, where the older library's TSocket.Open throws an
        /// AlreadyOpen TTransportException on a socket that is already connected.
        /// </summary>
        public static void Open(this TTransport transport)
        {
            if (!transport.IsOpen)
                transport.OpenAsync(CancellationToken.None).GetAwaiter().GetResult();
        }
    }
}

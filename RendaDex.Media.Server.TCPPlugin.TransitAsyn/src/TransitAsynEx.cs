/*
 * Queues transit requests in memory and forwards each one, on a single background thread, to a TCP
 * server on the loopback address at a port given by the caller. Start stores the port, enqueues
 * the request and starts the worker thread when none is running; Stop aborts that thread and
 * clears the running flag. The worker polls the queue every 200 ms, takes one request at a time
 * and passes it to DoTransit. DoTransit sends it as message 301 and reads framed replies until a
 * terminating type arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Net;
using RendaDex.Media.Model.NetWork;
using RendaDex.Media.Serialization;
using RendaDex.Media.NetWork;
using RendaDex.Media.Constant;

namespace RendaDex.Media.Server.TCPPlugin.TransitAsyn
{
    public static class TransitAsynEx
    {
		/// <summary>
		/// Enqueue and Dequeue happen inside lock (QList), and the same lock also guards IsRunning.
		/// </summary>
		private static Queue<TransitRequestModel> QList = new Queue<TransitRequestModel>();
		/// <summary>
		/// Upper bound on pending requests; Start drops a new request when the queue already holds
		/// this many.
		/// </summary>
		private static int MaxCount = 1000;
        private static Thread qThread = null;
        /// <summary>
        /// Set by the first Start call that enqueues; while it is true, later calls only enqueue.
        /// Cleared only by Stop.
        /// </summary>
        private static bool IsRunning = false;

        /// <summary>
        /// Loopback port DoTransit connects to; while it is 0, DoTransit returns without sending.
        /// </summary>
        private static int ServerPort = 0;

        public static void Start(int sp, TransitRequestModel items)
        {
            try
            {
                // A zero port returns before anything is stored, so the previously stored port
                // stays in effect.
                if (sp == 0) return;
                // Overwritten on every call with a nonzero port, even when items is null, so the
                // latest caller decides where all queued requests go.
                ServerPort = sp;

                if (items == null) return;
                NTrace.LogAppMessage("Server", "TransitAsynEx.Start ===={0}", QList.Count);

                lock (QList)
                {
                    // When the queue is full, the request is lost after a log line and the caller
                    // is not told.
                    if (QList.Count >= MaxCount)
                    {
                        NTrace.LogAppMessage("Server", "TransitAsynEx   QList.Count >= MaxCount");
                        return;
                    }

                    QList.Enqueue(items);
                    // Checking and setting the flag under the same lock as Enqueue lets only one
                    // caller go on to create the thread.
                    if (IsRunning) return;
                    IsRunning = true;
                }

                // Runs CB_ClearItems until aborted by Stop.
                if (qThread == null)
                {
                    NTrace.LogAppMessage("Server", "TransitAsynEx.qThread ===>>>执行了一次");
                    qThread = new Thread(CB_ClearItems);
                    qThread.SetApartmentState(ApartmentState.STA);
                    // A background thread does not keep the process alive on shutdown.
                    qThread.IsBackground = true;
                    qThread.Start();
                }
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Server", ex);
            }
        }

        /// <summary>
        /// 终止该方法的执行。
        /// </summary>
        public static void Stop()
        {
            try
            {
                lock (QList)
                {
                    if (!IsRunning) return;
                }
                // Abort raises ThreadAbortException in the worker, which CB_ClearItems catches and
                // logs; Join waits for the thread to end.
                qThread.Abort();
                qThread.Join();
            }
            catch (ThreadAbortException) { }
            catch { }
            finally
            {
                // Also runs on the early return when nothing is running, so the next Start creates
                // a fresh thread.
                qThread = null;
                lock (QList)
                {
                    IsRunning = false;
                }
            }
        }

        private static void CB_ClearItems(object args)
        {
            try
            {
                NTrace.LogAppMessage("Server", "TransitAsynEx.CB_ClearItems Started");
                NTrace.LogAppMessage("Server", "TransitAsynEx.CB_ClearItems while(true) start=====>{0}",QList.Count);
                while (true)
                {
                    // An empty queue just loops again, so a new item waits up to about 200 ms
                    // before it is sent.
                    Thread.Sleep(200);
                    TransitRequestModel trm = null;
                    lock (QList)
                    {
                        if (QList.Count > 0)
                        {
                            trm = QList.Dequeue();
                        }
                    }
                    if (trm == null)
                    {
                        continue;
                    }
                    NTrace.LogAppMessage("Server", "TransitAsynEx.CB_ClearItems while(true) start2=====>{0}", QList.Count);
                    try
                    {
                        // Requests go out one at a time in FIFO order; a failure in one is logged
                        // and the loop moves to the next.
                        DoTransit(trm);
                    }
                    catch (ThreadAbortException)
                    {
                        NTrace.LogAppError("Server", "TransitAsynEx ThreadAbortException");
                        break;
                    }
                    catch (System.Net.WebException)
                    {
                        NTrace.LogAppError("Server", "TransitAsynEx WebException");
                    }
                    catch (Exception ex)
                    {
                        NTrace.LogAppError("Server", "TransitAsynEx inner");
                        NTrace.LogAppError("Server", ex);
                    }
                }
            }
            catch (ThreadAbortException)
            {
                NTrace.LogAppError("Server", "TransitAsynEx ThreadAbortException while(true)1");
            }
            catch (Exception ex)
            {
                NTrace.LogAppError("Server", "TransitAsynEx ThreadAbortException while(true)2");
                NTrace.LogAppError("Server", ex);
            }
        }

        private static void DoTransit(TransitRequestModel trm)
        {
            try
            {
                if (ServerPort == 0) return;
                if (trm == null) return;
                // The request body is packed as message type 301 before connecting.
                byte[] request = MessageHelper.Pack(301, trm);

                using (Socket c = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp))
                {
                    // 30000 ms both ways, so a server that stops answering makes a send or receive
                    // fail after 30 seconds, and the SocketException is swallowed below.
                    c.SendTimeout = c.ReceiveTimeout = 30000;

                    IPEndPoint ipep = new IPEndPoint(IPAddress.Loopback, ServerPort);
                    c.Connect(ipep);

                    TCPSafeOperator.Send(c, request);

                    bool isContinue = true;
                    int type = 0; int length = 0;
                    while (isContinue)
                    {
                        isContinue = false;
                        // Each reply frame is a 4-byte type, then a 4-byte length, both
                        // big-endian, then that many body bytes; e.g. type bytes 00 00 01 2E give
                        // 302.
                        request = TCPSafeOperator.Receive(c, 4);
                        type = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(request, 0));
                        request = TCPSafeOperator.Receive(c, 4);
                        length = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(request, 0));
                        // Cleared so a zero-length frame leaves request null instead of holding
                        // the length bytes.
                        request = null;
                        if (length > 0)
                        {
                            request = TCPSafeOperator.Receive(c, length);
                        }
                        // isContinue was reset to false above, so only 303 and 5 read another
                        // frame; 1 and any type not listed end the exchange like 0, 2, 3, 4 and
                        // 302.
                        switch (type)
                        {

                            case 0:
                            case 2:
                                {
                                    isContinue = false;
                                    break;
                                }
                            case 303:
                                {
                                    isContinue = true;
                                    break;
                                }
                            case 302:
                                {
                                    TransitResponseModel rq = MessageHelper.Unpack<TransitResponseModel>(request);
                                    isContinue = false;
                                    break;
                                }
                            case 3:
                            case 4:
                                {
                                    isContinue = false;
                                    break;
                                }
                            case 5:
                                {
                                    isContinue = true;
                                    break;
                                }
                            case 1:
                                break;
                        }
                    }
                    // Sends the last frame's type back to the server as the closing message, only
                    // when the loop ended without an exception.
                    c.Send(MessageHelper.Pack(type));
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (SocketException)
            { 
            }
            catch (Exception ex)
            {
                // Socket and abort errors above are dropped without logging; other errors are
                // logged. An exception caught here does not reach CB_ClearItems.
                NTrace.LogAppError("Server", ex);
            }
        }
    }
}

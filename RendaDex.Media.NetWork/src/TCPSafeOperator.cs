using System;
using System.Net.Sockets;

namespace RendaDex.Media.NetWork
{
    /// <summary>
    /// Whole-buffer socket reads and writes: a call returns only when every byte is through.
    /// </summary>
    public static class TCPSafeOperator
    {
        /// <summary>
        /// Sends every byte of data, however many Send calls that takes.
        /// </summary>
        public static void Send(Socket socket, byte[] data)
        {
            int sent = 0;
            while (sent < data.Length)
            {
                sent += socket.Send(data, sent, data.Length - sent, SocketFlags.None);
            }
        }

        /// <summary>
        /// Reads exactly length bytes; throws SocketException when the peer closes first.
        /// </summary>
        public static byte[] Receive(Socket socket, int length)
        {
            byte[] buffer = new byte[length];
            int read = 0;
            while (read < length)
            {
                int n = socket.Receive(buffer, read, length - read, SocketFlags.None);
                if (n <= 0)
                {
                    throw new SocketException((int)SocketError.ConnectionReset);
                }
                read += n;
            }
            return buffer;
        }
    }
}

// Stand-in for the drive, which can't be had here: a Modbus TCP server on 127.0.0.1 at a free port,
// over a table of holding registers that its caller sets. It answers read holding registers (3) and
// write single register (6), and exception 2 for a read of an address it does not hold.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DriveStandIn
{
    public sealed class ModbusDrive : IDisposable
    {
        private readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<TcpClient> m_Clients = new List<TcpClient>();
        private readonly List<Thread> m_Threads = new List<Thread>();

        public ModbusDrive()
        {
            m_Listener.Start();
            Port = ((IPEndPoint)m_Listener.LocalEndpoint).Port;
            Start(Accept);
        }

        public int Port { get; }

        public ConcurrentDictionary<ushort, ushort> Registers { get; } = new ConcurrentDictionary<ushort, ushort>();

        private void Start(ThreadStart work)
        {
            Thread thread = new Thread(work) { IsBackground = true };
            lock (m_Threads)
                m_Threads.Add(thread);
            thread.Start();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = m_Listener.AcceptTcpClient();
                    lock (m_Clients)
                        m_Clients.Add(client);
                    Start(() => Serve(client));
                }
            }
            catch (Exception)
            {
                // the listener was stopped
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] header = new byte[7];
                while (Receive(stream, header))
                {
                    byte[] request = new byte[(header[4] << 8 | header[5]) - 1];
                    if (!Receive(stream, request))
                        break;
                    byte[] answer = Answer(request);
                    byte[] frame = new byte[7 + answer.Length];
                    Array.Copy(header, frame, 7);
                    frame[4] = (byte)((answer.Length + 1) >> 8);
                    frame[5] = (byte)(answer.Length + 1);
                    Array.Copy(answer, 0, frame, 7, answer.Length);
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception)
            {
                // the connection was closed
            }
            client.Close();
        }

        private byte[] Answer(byte[] request)
        {
            byte function = request[0];
            ushort address = (ushort)(request[1] << 8 | request[2]);
            ushort data = (ushort)(request[3] << 8 | request[4]);
            ushort value;
            // This stub answers a read only when exactly one register is asked for and gives
            // exception 2 for any other quantity. A Modbus server returns up to 125 registers for
            // one read.
            if (function == 3 && data == 1 && Registers.TryGetValue(address, out value))
                return new byte[] { function, 2, (byte)(value >> 8), (byte)value };
            if (function == 6)
            {
                Registers[address] = data;
                return request;
            }
            return new byte[] { (byte)(function | 0x80), (byte)(function == 3 ? 2 : 1) };
        }

        private static bool Receive(NetworkStream stream, byte[] buffer)
        {
            for (int read = 0; read < buffer.Length; )
            {
                int received = stream.Read(buffer, read, buffer.Length - read);
                if (received == 0)
                    return false;
                read += received;
            }
            return true;
        }

        /// <summary>
        /// Stops the server and waits for its threads to end
        /// </summary>
        public void Dispose()
        {
            m_Listener.Stop();
            lock (m_Clients)
                m_Clients.ForEach(client => client.Close());
            Thread[] threads;
            lock (m_Threads)
                threads = m_Threads.ToArray();
            foreach (Thread thread in threads)
                thread.Join(1000);
        }
    }
}

using System;
using System.IO;
using System.Net.Sockets;
using DD.SysDev.Architecture;
using ParametersManager.Architecture;

namespace ATV31Drivev1ModbusDeviceServices
{
    /// <summary>
    /// Device brick of a drive reached over Modbus TCP; creates the device's services
    /// </summary>
    public class AtvModbusSlave : DeviceBrick
    {
        private const byte FUNCTION_READ_HOLDING_REGISTERS = 3;
        private const byte FUNCTION_WRITE_SINGLE_REGISTER = 6;
        /// <summary>
        /// Time-out of a request, in milliseconds
        /// </summary>
        private const int REQUEST_TIME_OUT = 1000;

        private TcpClient m_Client;
        private byte m_UnitId;
        private ushort m_TransactionId;

        /// <param name="connectionId">Modbus TCP address of the drive, host:port/unit</param>
        public AtvModbusSlave(Kernel kernel, Device parentDevice, ParametersManagerBrick parametersManager, string connectionId)
            : base(kernel, parentDevice, parametersManager)
        {
            ConnectionId = connectionId;
            new ModbusStatesSynchro(this);
            new StopCommandService(this);
        }

        public string ConnectionId { get; }

        /// <summary>
        /// Opens the connection to the drive, unless it is open
        /// </summary>
        /// <returns>true if connected</returns>
        public bool Connect()
        {
            if (m_Client != null)
                return true;
            TcpClient client = null;
            try
            {
                string[] address = ConnectionId.Split(':', '/');
                m_UnitId = byte.Parse(address[2]);
                client = new TcpClient();
                client.ReceiveTimeout = REQUEST_TIME_OUT;
                client.SendTimeout = REQUEST_TIME_OUT;
                client.Connect(address[0], int.Parse(address[1]));
                m_Client = client;
                return true;
            }
            catch (Exception)
            {
                client?.Close();
                return false;
            }
        }

        /// <summary>
        /// Reads one holding register; value is kept when the drive does not answer
        /// </summary>
        public bool ReadRegister(ushort address, ref ushort value)
        {
            return Exchange(FUNCTION_READ_HOLDING_REGISTERS, address, 1, ref value);
        }

        public bool WriteRegister(ushort address, ushort value)
        {
            return Exchange(FUNCTION_WRITE_SINGLE_REGISTER, address, value, ref value);
        }

        /// <summary>
        /// Sends a request of one function, address and value, and reads back the register value
        /// </summary>
        /// <returns>false on an exception response, a time-out or a closed connection</returns>
        private bool Exchange(byte function, ushort address, ushort data, ref ushort value)
        {
            try
            {
                m_TransactionId++;
                byte[] request = { (byte)(m_TransactionId >> 8), (byte)m_TransactionId, 0, 0, 0, 6, m_UnitId, function,
                    (byte)(address >> 8), (byte)address, (byte)(data >> 8), (byte)data };
                NetworkStream stream = m_Client.GetStream();
                stream.Write(request, 0, request.Length);
                byte[] header = Receive(stream, 7);
                byte[] response = Receive(stream, (header[4] << 8 | header[5]) - 1);
                if (response[0] != function)
                    return false;
                int offset = function == FUNCTION_READ_HOLDING_REGISTERS ? 2 : 3;
                value = (ushort)(response[offset] << 8 | response[offset + 1]);
                return true;
            }
            catch (Exception)
            {
                m_Client?.Close();
                m_Client = null;
                return false;
            }
        }

        private static byte[] Receive(NetworkStream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int read = 0; read < count; )
            {
                int received = stream.Read(buffer, read, count - read);
                if (received == 0)
                    throw new IOException("Connection closed by the drive");
                read += received;
            }
            return buffer;
        }
    }
}

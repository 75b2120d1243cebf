/*
 * Routes the connection and register-read steps of StatesSynchro through the AtvModbusSlave given
 * at construction, which owns the single TCP connection and the Modbus framing. Each register type
 * of State maps to a fixed holding-register address, and that address is read one register at a
 * time.
 */
using System.Collections.Generic;
using ATV31Drivev1Services;

namespace ATV31Drivev1ModbusDeviceServices
{
    /// <summary>
    /// States synchronization of a drive reached over Modbus TCP
    /// </summary>
    public class ModbusStatesSynchro : StatesSynchro
    {
        /// <summary>
        /// Modbus address of each state register
        /// </summary>
        private static readonly Dictionary<State.eRegisterType, ushort> REGISTER_ADDRESSES = new Dictionary<State.eRegisterType, ushort>
        {
            { State.eRegisterType.cRegisterETA, 3201 },
            { State.eRegisterType.cRegisterETI, 3206 },
            { State.eRegisterType.cRegisterLRS1, 3250 },
            { State.eRegisterType.HMIS, 3240 },
        };

        private readonly AtvModbusSlave m_Slave;

        public ModbusStatesSynchro(AtvModbusSlave slave)
            : base(slave)
        {
            m_Slave = slave;
        }

        protected override bool Connect()
        {
            // m_ConnectionId is inherited from the base class and is refreshed from the slave on
            // each connect. The slave returns true at once while its connection is open, and after
            // a failed exchange it opens a new one.
            m_ConnectionId = m_Slave.ConnectionId;
            return m_Slave.Connect();
        }

        protected override bool GetRegisterValue(State.eRegisterType register, ref ushort value)
        {
            // All four register types have an address in the table. On a failed read the slave
            // returns false and leaves value unchanged, because Exchange assigns it only after a
            // matching response.
            return m_Slave.ReadRegister(REGISTER_ADDRESSES[register], ref value);
        }
    }
}

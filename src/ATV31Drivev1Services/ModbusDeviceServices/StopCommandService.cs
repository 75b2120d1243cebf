using ArchitectureLayer.Services;

namespace ATV31Drivev1ModbusDeviceServices
{
    /// <summary>
    /// Stops the motor by writing the halt command to the drive's command word
    /// </summary>
    public class StopCommandService : SynchronousService
    {
        private const string DEVICE_SERVICE_ID = "StopCommandService";
        /// <summary>
        /// CMD register
        /// </summary>
        private const ushort COMMAND_ADDRESS = 8501;
        /// <summary>
        /// Enable operation with bit 8 (halt) set
        /// </summary>
        private const ushort HALT_COMMAND = 0x010F;

        private readonly AtvModbusSlave m_Slave;

        public StopCommandService(AtvModbusSlave slave)
            : base(DEVICE_SERVICE_ID, slave)
        {
            m_Slave = slave;
        }

        /// <returns>whether the drive took the command</returns>
        protected override object[] DoExecute(params object[] arguments)
        {
            return new object[] { m_Slave.WriteRegister(COMMAND_ADDRESS, HALT_COMMAND) };
        }
    }
}

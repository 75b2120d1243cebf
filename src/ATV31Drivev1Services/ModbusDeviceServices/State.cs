namespace ATV31Drivev1ModbusDeviceServices
{
    /// <summary>
    /// Device state: ON when the masked value of its register equals its value
    /// </summary>
    public class State
    {
        /// <summary>
        /// Register the state is read from
        /// </summary>
        public enum eRegisterType
        {
            cRegisterETA,
            cRegisterETI,
            cRegisterLRS1,
            HMIS
        }

        public enum eStatus
        {
            cStatusOff,
            cStatusOn
        }

        public eRegisterType m_RegisterType;
        public ushort m_Mask;
        public ushort m_Value;
        public eStatus m_Status = eStatus.cStatusOff;

        /// <param name="name">state code, the key of the state table</param>
        public State(string name, eRegisterType type, ushort mask, ushort value)
        {
            m_RegisterType = type;
            m_Mask = mask;
            m_Value = value;
        }
    }
}

// Stand-in for the host framework that loads this plug-in, which can't be had here:
// an attribute holding a boolean or a text value.
using System;

namespace ParametersManager.Valorizations.Attributes
{
    public interface IAttribute
    {
        void ChangeFrom(object sender, object value);
        void ChangeFromString(object sender, string value);
        bool AsBoolean();
        string AsDisplayedValue();
        object AsObject();
    }

    public class ParameterAttribute : IAttribute
    {
        private object m_Value;

        public ParameterAttribute(object value)
        {
            m_Value = value;
        }

        public void ChangeFrom(object sender, object value)
        {
            m_Value = value;
        }

        /// <summary>
        /// Converts the text to the attribute's type
        /// </summary>
        public void ChangeFromString(object sender, string value)
        {
            m_Value = m_Value is bool ? (object)bool.Parse(value) : value;
        }

        public bool AsBoolean()
        {
            return Convert.ToBoolean(m_Value);
        }

        public string AsDisplayedValue()
        {
            return Convert.ToString(m_Value);
        }

        public object AsObject()
        {
            return m_Value;
        }
    }
}

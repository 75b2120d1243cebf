// Stand-in for the host framework that loads this plug-in, which can't be had here:
// a parameters manager loaded from a model file of path=value lines.
using System.Collections.Generic;
using System.IO;
using ParametersManager.Valorizations.Attributes;

namespace ParametersManager.Architecture
{
    public class ParametersManagerBrick
    {
        private readonly Dictionary<string, IAttribute> m_Attributes = new Dictionary<string, IAttribute>();

        /// <summary>
        /// Loads the model: a value True or False makes a boolean attribute, any other a text one
        /// </summary>
        public ParametersManagerBrick(string modelFile)
        {
            foreach (string line in File.ReadAllLines(modelFile))
            {
                int separator = line.IndexOf('=');
                if (separator < 0)
                    continue;
                string value = line.Substring(separator + 1).Trim();
                bool flag;
                m_Attributes[line.Substring(0, separator).Trim()] = new ParameterAttribute(bool.TryParse(value, out flag) ? (object)flag : value);
            }
        }

        public IEnumerable<KeyValuePair<string, IAttribute>> Attributes
        {
            get { return m_Attributes; }
        }

        /// <returns>the attribute, or null for a path the model lacks</returns>
        public IAttribute GetAttribute(string path)
        {
            IAttribute attribute;
            return m_Attributes.TryGetValue(path, out attribute) ? attribute : null;
        }
    }
}

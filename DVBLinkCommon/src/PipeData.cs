/*
 * Message object carried in both directions over the pipes. It serializes as a pipe_data element
 * holding a command, a success flag and a result string.
 */
using System.Xml.Serialization;

namespace DVBLink.Common
{
    [XmlRoot(ElementName = "pipe_data", IsNullable = false, Namespace = "http://www.tortetix.com")]
    public class PipeData
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor. It sets the command and data to
        /// empty strings.
        /// </summary>
        public PipeData()
            : this(string.Empty, string.Empty)
        {
        }

        public PipeData(string command)
            : this(command, string.Empty)
        {
        }

        /// <summary>
        /// Leaves Success false; use the three-argument form to set it.
        /// </summary>
        public PipeData(string command, string xml_string)
        {
            Command = command;
            DataString = xml_string;
        }

        public PipeData(string command, string xml_string, bool success)
        {
            Command = command;
            DataString = xml_string;
            Success = success;
        }

        /// <summary>
        /// The XML element names set here form the wire format, so both ends must agree on them.
        /// </summary>
        [XmlElement(ElementName = "command")]
        public string Command
        {
            get;
            set;
        }
        [XmlElement(ElementName = "result_status")]
        public bool Success
        {
            get;
            set;
        }
        [XmlElement(ElementName = "result_string")]
        public string DataString
        {
            get;
            set;
        }
    }
}

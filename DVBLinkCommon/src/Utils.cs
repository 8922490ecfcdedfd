/*
 * Helpers for XmlSerializer round-trips, conversion between DateTime and Unix-epoch seconds, and a
 * user-name suffix chosen from a capability dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.IO;
using System.Xml;

namespace DVBLink.Common
{
    public static class Utils
    {
        /// <summary>
        /// Writes data as XML into memory and returns it decoded as UTF-8. The pipe classes send
        /// this text and parse it back with XmlDeserialize.
        /// </summary>
        public static string XmlSerialize<valueType>(valueType data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (XmlWriter xw = XmlWriter.Create(ms))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(valueType));
                    ser.Serialize(xw, data);
                    // Flushes so that all buffered XML reaches the stream before ToArray copies
                    // it.
                    xw.Flush();
                    return System.Text.Encoding.UTF8.GetString(ms.ToArray());
                }
            }
        }

        /// <summary>
        /// Throws on malformed XML, or when the root element doesn't match valueType's mapping.
        /// </summary>
        public static valueType XmlDeserialize<valueType>(string xml)
        {
            using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(xml)))
            {
                using (XmlReader xr = XmlReader.Create(ms))
                {
                    XmlSerializer ser = new XmlSerializer(typeof(valueType));
                    return (valueType)ser.Deserialize(xr);
                }
            }
        }

        /// <summary>
        /// Treats time as whole seconds after the Unix epoch; for example, 90 gives one minute
        /// thirty seconds after it. The result's Kind is Unspecified.
        /// </summary>
        public static DateTime CTimeToDateTime(long time)
        {
            DateTime ut = new DateTime(1970, 1, 1);
            ut = ut.Add(TimeSpan.FromSeconds(time));
            return ut;
        }

        /// <summary>
        /// Inverse of CTimeToDateTime. The fraction is cut toward zero, so 1.9 seconds gives 1 and
        /// -1.5 gives -1. The Kind of time is ignored.
        /// </summary>
        public static long DateTimeToCTime(DateTime time)
        {
            DateTime ut = new DateTime(1970, 1, 1);
            TimeSpan span = time.Subtract(ut);
            return (long)span.TotalSeconds;
        }

        /// <summary>
        /// For an extender, returns the current user name with spaces and backslashes turned into
        /// underscores, so "DOM\a b" gives "DOM_a_b". Otherwise returns an empty string.
        /// </summary>
        public static string GetPostfix(Dictionary<string, object> mc_capabilities)
        {
            string postfix = "";
            if (Utils.IsExtender(mc_capabilities))
            {
                postfix = System.Environment.UserName;
                postfix = postfix.Replace(" ", "_");
                postfix = postfix.Replace("\\", "_");
            }

            return postfix;
        }

        /// <summary>
        /// True when the dictionary is non-null and either has no "console" key or holds false
        /// under it. A null dictionary gives false. A non-bool value under the key makes the cast
        /// throw.
        /// </summary>
        public static bool IsExtender(Dictionary<string, object> mc_capabilities)
        {
            bool res = false;

            if (null != mc_capabilities)
            {
                if (!mc_capabilities.ContainsKey("console") || (mc_capabilities.ContainsKey("console") && ((bool)mc_capabilities["console"] == false)))
                    res = true;
            }

            return res;
        }
    }
}

namespace ElleLix.DataStore.Consumer.V3.Extensions
{
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    using SR = ElleLix.DataStore.Consumer.V3.Properties.Resources;

    /// <summary>
    /// JSON helpers. The main purpose of this is to make unit testing easier.
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// Wraps JSON DeserializeObject.
        /// </summary>
        /// <param name="value">Json value.</param>
        /// <param name="type">Object type.</param>
        /// <returns>The object.</returns>
        public static object DeserializeObject(string value, System.Type type)
        {
            // Thin wrapper so a test can stand in for serialization.
            return Newtonsoft.Json.JsonConvert.DeserializeObject(value, type);
        }

        /// <summary>
        /// Wraps JSON SerializeObject.
        /// </summary>
        /// <param name="value">Value to serialize.</param>
        /// <returns>Serialized Value.</returns>
        public static string SerializeObject(object value)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(value);
        }
    }

    /// <summary>
    /// Provides data extensions such as hexadecimal conversions and ACL codes.
    /// </summary>
    internal static class DataExtensions
    {
        /// <summary>
        /// Log Base-Location represents this methods base address within the file, since we don't have a line number.
        /// </summary>
        const int LogLocationBase = 120000;

        /// <summary>
        /// Converts a byte array into a hex string.
        /// </summary>
        /// <param name="value">Byte array to conver to a hex string.</param>
        /// <returns>Byte array represented in hexadecimal.</returns>
        public static string FromByteArrayToHex(this byte[] value)
        {
            StringBuilder sb = new StringBuilder();
            if (value != null)
            {
                foreach (var b in value)
                {
                    // Two uppercase digits per byte, e.g. { 10, 255 } becomes "0AFF".
                    sb.Append(b.ToString("X2", CultureInfo.CurrentCulture));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Converts a hex string into a lift of bytes.
        /// </summary>
        /// <param name="value">Hex string to convert to a byte array.</param>
        /// <returns>Byte array of the inputted hex string.</returns>
        public static byte[] FromHexToByteArray(this string value)
        {
            List<byte> bytesList = new List<byte>();
            if (value != null)
            {
                // Strip out CRLF etc.
                string filteredValue = value.Replace(" ", string.Empty);
                filteredValue = filteredValue.Replace("\r", string.Empty);
                filteredValue = filteredValue.Replace("\n", string.Empty);

                // Group by two characters and parse
                if (filteredValue.Length % 2 == 0)
                {
                    for (int i = 0; i < filteredValue.Length; i += 2)
                    {
                        byte curbyte = 0;
                        if (byte.TryParse(filteredValue.Substring(i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out curbyte))
                        {
                            bytesList.Add(curbyte);
                        }
                        else
                        {
                            // A bad pair is logged and skipped, so the result can be shorter than
                            // half the input; e.g. "0AZZ10" gives { 10, 16 }.
                            ServiceTrace.LogWarning(SR.InternalFailure, (LogLocationBase + 30).ToString(CultureInfo.InvariantCulture));
                        }
                    }
                }
            }

            return bytesList.ToArray();
        }
    }
}

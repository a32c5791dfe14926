/*
 * Formats bytes as a text dump: the lead string, then each byte as two uppercase hex digits
 * separated by spaces, with a CRLF line break after every 20 bytes, so 25 bytes give 20 on the
 * first line and 5 on the second. The string overload converts through StringToBytes first.
 */
using System.Text;

namespace SOLNOTEC.Support
{
    public static class SOLNOTECDump
    {
        //
        // FUNCTIONS

        public static string Hex(string lead, string data) => Hex(lead, SOLNOTECCopy.StringToBytes(data));

        public static string Hex(string lead, byte[] data)
        {
            if (lead == null) lead = string.Empty;
            // Empty or null data returns just the lead, with nothing after it.
            if (data == null || data.Length == 0) return lead;

            int iLines = (data.Length + 20 - 1) / 20;
            // The capacity estimate allows three characters per byte plus two per line, enough
            // that the builder does not need to grow.
            StringBuilder sb = new StringBuilder(lead.Length + (data.Length * 3) + (iLines * 2));
            sb.Append(lead);

            for (int i = 0; i < data.Length; i++)
            {
                if (i > 0)
                {
                    if (i % 20 == 0) sb.Append("\r\n");
                    else sb.Append(' ');
                }

                sb.Append(data[i].ToString("X2"));
            }

            return sb.ToString();
        }
    }
}

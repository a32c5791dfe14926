/*
 * Converts between strings and byte arrays at one character per byte and expands \xHH escapes.
 * BytesToString maps each byte to the character of the same code (0 to 255), while StringToBytes
 * keeps only the low 8 bits of each character. Null input gives an empty result.
 */
namespace SOLNOTEC.Support
{
    public static class SOLNOTECCopy
    {
        //
        // FUNCTIONS
        public static string BytesToString(byte[] data)
        {
            if (data == null) return string.Empty;

            char[] chars = new char[data.Length];
            for (int i = 0; i < data.Length; i++) chars[i] = (char)data[i];
            return new string(chars);
        }
        public static byte[] StringToBytes(string data)
        {
            if (data == null) return new byte[0];

            byte[] bytes = new byte[data.Length];
            // Characters above 255 lose their high bits in this cast.
            for (int i = 0; i < data.Length; i++) bytes[i] = (byte)data[i];
            return bytes;
        }

        public static string ToBinaryString(string input)
        {
            if (string.IsNullOrEmpty(input)) return string.Empty;

            System.Text.StringBuilder output = new System.Text.StringBuilder(input.Length);
            for (int i = 0; i < input.Length; i++)
            {
                // The i + 3 bound makes sure both hex digits exist, so a trailing "\x4" is copied
                // as plain text.
                if (input[i] == '\\' && i + 3 < input.Length && input[i + 1] == 'x') // \x15;
                {
                    int high = MapHexCharToNibble(input[i + 2]);
                    int low = MapHexCharToNibble(input[i + 3]);

                    if (high >= 0 && low >= 0) // \x15;
                    {
                        // Two digits form one character; "\x41" becomes code 0x41 = 65, 'A'. Only
                        // the four escape characters are consumed, so a following character is
                        // copied as plain text.
                        output.Append((char)((high << 4) | low));
                        i += 3;
                        continue;
                    }
                }
                // Reached for ordinary characters and for escapes with a non-hex digit, where the
                // backslash is copied and scanning carries on.
                output.Append(input[i]);
            }
            return output.ToString();
        }
        private static int MapHexCharToNibble(char ch) // Hex3 (e.g. \x15;)
        {
            if (ch >= '0' && ch <= '9') return ch - '0';
            if (ch >= 'a' && ch <= 'f') return ch - 'a' + 10;
            if (ch >= 'A' && ch <= 'F') return ch - 'A' + 10;
            return -1;  // error
        }
    }
}

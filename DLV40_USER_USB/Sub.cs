using System;

namespace DLV40_USER_USB
{
    public class Sub
    {
        public static long StringToHex(string s)
        {
            long hex = 0;
            long fct = 1;
            for (int i = 0; i < s.Length; ++i)
            {
                // Walks from the last character, so each digit is weighted by 16 raised to its
                // position from the right: "1F" gives 15*1 + 1*16 = 31.
                char c = s[s.Length - 1 - i];
                // Letters A-F in either case map to 10-15 and digits to 0-9. Any other character
                // is not a hex digit and throws.
                if (c >= 'A' && c <= 'F')
                    c = Convert.ToChar(10 + (Convert.ToInt16(c) - 65));
                else if (c >= 'a' && c <= 'f')
                    c = Convert.ToChar(10 + (Convert.ToInt16(c) - 97));
                else if (c >= '0' && c <= '9')
                    c = Convert.ToChar(Convert.ToInt16(c) - 48);
                else
                    throw new FormatException("Not a hex digit: '" + c + "'");
                hex += c * fct;
                fct *= 16;
            }
            return hex;
        }
    }
}

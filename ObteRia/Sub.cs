using System;

namespace ObteRia
{
    /// <summary>
    /// Hex text parsing shared by the HEX file reader; digits are read right to left.
    /// </summary>
    public class Sub
    {
        /// <summary>
        ///    Convert a string holding a hexadecimal number (of the form "0AF8", lower
        ///    case or upper case) to a long number.
        /// </summary>
        /// <param name="s">The hex string, with no leading "0x" etc.</param>
        /// <returns>A long int value.</returns>
        public static long StringToHex(string s)
        {
            long total = 0;
            long factor = 1;	// binary 0001
            for (int i = 0; i < s.Length; i++)	// count each character
            {
                char digit = s[s.Length - 1 - i];
                if ((digit >= 'A') && (digit <= 'F'))
                {
                    digit = Convert.ToChar(10 + (Convert.ToInt16(digit) - 65));	// 65 = ASCII 'A'
                }
                else if ((digit >= 'a') && (digit <= 'f'))
                {
                    digit = Convert.ToChar(10 + (Convert.ToInt16(digit) - 97));	// 97 = ASCII 'a'
                }
                else if ((digit >= '0') && (digit <= '9'))
                {
                    digit = Convert.ToChar(Convert.ToInt16(digit) - 48);	// 48 = ASCII '0'
                }
                else
                {
                    // Any character outside the hex ranges is not a hex digit.
                    throw new FormatException("Not a hex digit: '" + digit + "'");
                }
                total += digit * factor;
                // Each step left multiplies the weight by 16, e.g. "0AF8" = 8 + 15*16 + 10*256 =
                // 2808.
                factor *= 16;
            }
            return total;
        }

    }
}

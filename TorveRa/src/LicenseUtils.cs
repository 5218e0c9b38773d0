/*
 * Checks an encoded status string. The string is decoded character by character, and the check
 * passes only when it does not start with "false" and its encoded day count equals today's UTC
 * date.
 */
using System;

namespace TorveRa
{
    internal class LicenseUtils {
        static string Decrypt (string value) {
            string returnValue = "";
            int charIndex = 0;
            foreach (char letter in value) {
                charIndex++;
                // Each character is XORed with a key byte that depends on its 1-based position, so
                // the same letter decodes differently at different positions.
                int decryptedNumber = letter ^ ((3765 + charIndex * charIndex) & 0xff);
                // If decoding would yield CR, LF or zero, the original character is kept instead.
                if (decryptedNumber == (int) '\r' || decryptedNumber == (int) '\n' || decryptedNumber == 0) {
                    returnValue += letter;
                }else {
                    returnValue += (char) decryptedNumber;
                }
            }
            return returnValue;
        }

        static DateTime DecryptDateTime (string value) {
            var reference = new DateTime (1970, 1, 1, 0, 0, 0);
            // The text must be a plain integer count of days added to the reference date in the
            // code. Non-numeric text makes int.Parse throw.
            return reference.AddDays (int.Parse (value));
        }

        public static bool Success (string value) {
            string decodedValue = Decrypt (value);
            if (decodedValue.StartsWith ("false"))
                return false;
            
            // The first four characters are skipped whatever they are; only a "false" prefix is
            // tested.
            int skipLength = "true".Length;

            DateTime decryptedDateTime = DecryptDateTime (decodedValue.Substring (skipLength));
            DateTime systemDateTimeNow = System.DateTime.UtcNow.Date;

            // The date is compared to the UTC date, not local time, so the test can fail near
            // midnight in non-UTC zones.
            return decryptedDateTime == systemDateTimeNow;
        }
    }
}

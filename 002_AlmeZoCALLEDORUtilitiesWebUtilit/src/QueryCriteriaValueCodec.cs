/*
 * Packs a list of strings into one string and unpacks it again. Each value's length is stored up
 * front, so a value may itself contain commas: { "a,b", "c" } encodes to "3,1;a,b,c" and decodes
 * back to the same two values.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace AlmeZo.CALLEDOR.Utilities.WebUtilities.AdHocQuery
{
    public class QueryCriteriaValueCodec
    {
        //Format [Lengths];[Values]
        //For example
        //Value1, Value22 --> 6,7;Value1,Value22
        private const string DELIMITER_SEMICOLON = ";";
        private const string DELIMITER_COMMA = ",";

        public static string Encode(string value)
        {
            // A single value is encoded as a one-element list; for example, "" gives "0;".
            return Encode(new List<string>() { value }.ToArray());
        }

        public static string Encode(string[] values)
        {
            StringBuilder StringLengths = new StringBuilder();
            StringBuilder EncodedValue = new StringBuilder();

            //Encoding
            for (int i = 0; i < values.Length; i++)
            {
                if (i != 0)
                {
                    StringLengths.Append(DELIMITER_COMMA);
                    EncodedValue.Append(DELIMITER_COMMA);
                }

                // A null value adds an empty length and empty text, so { "a", null } gives
                // "1,;a,".
                if (values[i] != null)
                {
                    StringLengths.Append(values[i].Length.ToString());
                    EncodedValue.Append(values[i]);
                }
                else
                {
                    StringLengths.Append("");
                    EncodedValue.Append("");
                }
            }
            return StringLengths.ToString() + DELIMITER_SEMICOLON + EncodedValue.ToString();
        }

        public static string[] Decode(string code)
        {
            List<string> decodedStrings = new List<string>();

            #region DECODE
            //Decoding
            //Get String Lengths

            int nIndexOfDelimterSemicolon = code.IndexOf(DELIMITER_SEMICOLON);
            // The text before the first semicolon is the length list. The rest, including the
            // semicolon, is consumed by stringDecoder. The code must contain a semicolon.
            string stringLengthsShouldBeWalkedOn = code.Substring(0, nIndexOfDelimterSemicolon);
            string variablePart = code.Substring(nIndexOfDelimterSemicolon, code.Length - nIndexOfDelimterSemicolon);

            if (!stringLengthsShouldBeWalkedOn.Equals(string.Empty))
            {
                string[] stringLengths = stringLengthsShouldBeWalkedOn.Split(',');
                for (int i = 0; i < stringLengths.Length; i++)
                {
                    // Empty length entries, as written for null values, are skipped and add
                    // nothing to the result.
                    if (!stringLengths[i].Equals(string.Empty))
                    {
                        // decode every string accroding to their string length.
                        string decodedString = stringDecoder(int.Parse(stringLengths[i]), ref variablePart);
                        decodedStrings.Add(decodedString);
                    }
                }
            }
            #endregion
            return decodedStrings.ToArray();
        }

        /// <summary>
        /// Decode string according to len
        /// </summary>
        /// <param name="len"></param>
        /// <param name="variablePart"></param>
        /// <returns></returns>
        private static string stringDecoder(int len, ref string variablePart)
        {
            string decodeString;
            // Each call skips the one delimiter in front of its value. For "6,7;Value1,Value22",
            // the first call takes "Value1" from ";Value1,Value22" and leaves ",Value22". The
            // second call, with length 7 and 8 characters left, takes the rest, "Value22", and
            // empties the remainder.
            if (variablePart.Length == 0)
            {
                decodeString = string.Empty;
            }
            else if (variablePart.Length <= (len + 1))
            {
                // get everything out without removing semicolon and return empty string
                // to caller next time.
                decodeString = variablePart.Substring(1);
                variablePart = "";
            }
            else
            {
                //Skip the delimiter character.
                decodeString = variablePart.Substring(1, len);

                variablePart = variablePart.Substring(len + 1, variablePart.Length - (len + 1));
            }
            return decodeString;
        }
    }
}

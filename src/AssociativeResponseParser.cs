/*
 * Splits a text response made of key/value lines into (key, value) pairs and turns any failure in
 * that first pass, such as a null input, into an InvalidResponseException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lantedor.DeviceIntegration.Protocol.Common.Exception;

namespace Lantedor.DeviceIntegration.Protocol.Common
{
    public static class AssociativeResponseParser
    {
        private const char ParamSeparator = '=';

        private static readonly string[] s_endLineSeparators = { "\r", "\n" };

        public static IEnumerable<(string, string)> GetEntries(string input, char separator = ParamSeparator)
        {
            try
            {
                // All spaces are removed first, even inside values, and lines are split on CR or
                // LF with blank ones dropped; lines without the separator are skipped and only the
                // first two parts are kept, so "a = b=c" yields ("a", "b").
                return input.Replace(" ", string.Empty)
                    .Split(s_endLineSeparators, StringSplitOptions.RemoveEmptyEntries)
                    .Select(part => part.Split(separator))
                    .Where(split => split.Length > 1)
                    .Select(split => (split[0], split[1]));
            }
            catch (System.Exception e)
            {
                throw new InvalidResponseException("Unable to parse response", e);
            }
        }
    }
}

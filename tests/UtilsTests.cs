/*
 * Checks small helpers: parsing key=value pages, converting values regardless of culture, reading
 * and writing IP addresses as JSON strings, ContentType media type names, and converting between
 * CertificateSecurityOptions flags and an integer options mask.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net;
using Lantedor.DeviceIntegration.Protocol.Common.Exception;
using Lantedor.DeviceIntegration.Protocol.Common.Http;
using Lantedor.DeviceIntegration.Protocol.Common.Utils;
using Lantedor.DeviceIntegration.Protocol.Common.Utils.JsonConverters;
using Newtonsoft.Json;
using Xunit;

namespace Lantedor.DeviceIntegration.Protocol.Common.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void GetEntries_SplitsLinesIntoPairs()
        {
            // Spaces are dropped around keys and anywhere in values, both \r\n and \n end a line,
            // and a line without '=' is skipped, as the expected pairs show.
            var entries = AssociativeResponseParser.GetEntries("a = 1\r\nb=2 3\nnovalue\r\n").ToList();

            Assert.Equal(new[] { ("a", "1"), ("b", "23") }, entries);
            // A null page raises InvalidResponseException instead of yielding no entries.
            Assert.Throws<InvalidResponseException>(() => AssociativeResponseParser.GetEntries(null));
        }

        [Fact]
        public void ConvertValue_UsesTheInvariantCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // fr-FR writes one and a half as 1,5, so reading "1.5" as 1.5 shows the current
            // culture is ignored; finally restores the culture for later tests.
            CultureInfo.CurrentCulture = new CultureInfo("fr-FR");
            try
            {
                Assert.Equal(1.5, TypeConverterHelper.ConvertValue<double>("1.5"));
                Assert.True(TypeConverterHelper.ConvertValue<bool>("True"));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void StringIPAddressConverter_ReadsAndWritesStrings()
        {
            var converter = new StringIPAddressConverter();

            // The converter writes an address as its text form and reads an IPv6 string back into
            // an equal IPAddress.
            Assert.Equal("{\"Address\":\"127.0.0.1\"}", JsonConvert.SerializeObject(new { Address = IPAddress.Loopback }, converter));
            Assert.Equal(IPAddress.IPv6Loopback, JsonConvert.DeserializeObject<IPAddress>("\"::1\"", converter));
            Assert.Null(JsonConvert.DeserializeObject<IPAddress>("\"\"", converter));
        }

        [Fact]
        public void ContentType_HasItsMediaTypeName()
        {
            Assert.Equal("application/json", ContentType.ApplicationJson.GetString());
            Assert.Equal("text/xml", ContentType.TextXml.GetString());
            // Unknown has no media type name and throws.
            Assert.Throws<NotImplementedException>(() => ContentType.Unknown.GetString());
        }

        [Fact]
        public void CertificateSecurityOptions_ConvertToAndFromTheHttpsOptionsMask()
        {
            // The test expects this mask to read as exactly these two flags, and all five flags to
            // write as 0x13300 and read back unchanged.
            Assert.Equal(CertificateSecurityOptions.AllowUnknownCertificateAuthority | CertificateSecurityOptions.AllowInvalidDate,
                CertificateSecurityOptionsConverter.ConvertFromHttpsOptions(0x2100 | 0x1));
            var all = CertificateSecurityOptions.AllowUnknownCertificateAuthority | CertificateSecurityOptions.AllowWrongKeyUsage
                | CertificateSecurityOptions.AllowInvalidDate | CertificateSecurityOptions.AllowInvalidCommonName | CertificateSecurityOptions.AllowWeakSignature;
            Assert.Equal(0x13300, CertificateSecurityOptionsConverter.ConvertToHttpsOptions(all));
            Assert.Equal(all, CertificateSecurityOptionsConverter.ConvertFromHttpsOptions(0x13300));
        }
    }
}

/*
 * Maps each ContentType value to its MIME type string; Unknown and any value without a case throw
 * NotImplementedException, so a new enum member needs a case here before it can be converted.
 */
#region Using Directives

using System;

#endregion


namespace Lantedor.DeviceIntegration.Protocol.Common.Http
{
    public static class ContentTypeExtensions
    {
        public static string GetString(this ContentType contentType)
        {
            switch (contentType)
            {
                case ContentType.ApplicationJson: return "application/json";
                case ContentType.TextPlain: return "text/plain";
                case ContentType.TextXml: return "text/xml";
                case ContentType.Unknown:
                default:
                    throw new NotImplementedException($"{nameof(ContentType)}.{contentType} has not been added to the conversion method.");
            }
        }
    }
}

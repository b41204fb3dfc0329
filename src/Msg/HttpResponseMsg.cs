using System;

namespace Lantedor.DeviceIntegration.Protocol.Common.Msg
{
    /// <summary>
    /// Standard HTTP Response Object
    /// </summary>
    public class HttpResponseMsg<TMsgParamValuePairList> : IHttpResponseMsg where TMsgParamValuePairList : new()
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public HttpResponseMsg()
        {
            // The new() constraint guarantees that the list is never null after default
            // construction.
            ParamValuePairList = new TMsgParamValuePairList();
        }

        public TMsgParamValuePairList ParamValuePairList { get; set; }
    }
}

/*
 * Holds the HTTP service-point settings, marked for the "ServicePointConfiguration" configuration
 * section. The properties have private setters, so each With method builds a new instance. That
 * instance copies the other three values and replaces one, leaving the original unchanged. Calls
 * chain. For example, new ServicePointConfiguration().WithConnectionLimit(10) yields a limit of
 * 10, Expect100Continue true, MaxIdleTime 100000 and ReceiveBufferSize 8192.
 */
using Lantedor.Configuration;

namespace Lantedor.DeviceIntegration.Protocol.Common.Configuration
{
	[ConfigurationClass(DefaultName = ConfigurationRootSectionName)]
	public class ServicePointConfiguration
	{
		public const string ConfigurationRootSectionName = "ServicePointConfiguration";

		public ServicePointConfiguration WithConnectionLimit(int connectionLimit)
		{
			return new ServicePointConfiguration()
			{
				ConnectionLimit = connectionLimit,
				Expect100Continue = Expect100Continue,
				MaxIdleTime = MaxIdleTime,
				ReceiveBufferSize = ReceiveBufferSize,
			};
		}

		public ServicePointConfiguration WithExpect100Continue(bool expect100Continue)
		{
			return new ServicePointConfiguration()
			{
				ConnectionLimit = ConnectionLimit,
				Expect100Continue = expect100Continue,
				MaxIdleTime = MaxIdleTime,
				ReceiveBufferSize = ReceiveBufferSize,
			};
		}

		public ServicePointConfiguration WithMaxIdleTime(int maxIdleTime)
		{
			return new ServicePointConfiguration()
			{
				ConnectionLimit = ConnectionLimit,
				Expect100Continue = Expect100Continue,
				MaxIdleTime = maxIdleTime,
				ReceiveBufferSize = ReceiveBufferSize,
			};
		}

		public ServicePointConfiguration WithReceiveBufferSize(int receiveBufferSize)
		{
			return new ServicePointConfiguration()
			{
				ConnectionLimit = ConnectionLimit,
				Expect100Continue = Expect100Continue,
				MaxIdleTime = MaxIdleTime,
				ReceiveBufferSize = receiveBufferSize,
			};
		}

		/// <summary>
		/// The initializer repeats the attribute default, so instances built in code rather than
		/// loaded from configuration also start at 5.
		/// </summary>
		[ConfigurationProperty(IsRequired = true, DefaultValue = 5)]
		public int ConnectionLimit { get; private set; } = 5;

		[ConfigurationProperty(IsRequired = true, DefaultValue = true)]
		public bool Expect100Continue { get; private set; } = true;

		[ConfigurationProperty(IsRequired = true, DefaultValue = 100000)]
		public int MaxIdleTime { get; private set; } = 100000;

		[ConfigurationProperty(IsRequired = true, DefaultValue = 8192)]
		public int ReceiveBufferSize { get; private set; } = 8192;
	}
}

/*
 * Minimal dictionary contract of a count plus add, lookup and remove, each reporting success as a
 * bool.
 */
namespace Lantedor.DeviceIntegration.Protocol.Common.Concurrency
{
	public interface IConcurrentDictionary<in TKey, TValue>
	{
		int Count { get; }
		bool TryAdd(TKey key, TValue value);
		bool TryGetValue(TKey key, out TValue value);

		bool TryRemove(TKey key, out TValue value);
	}
}

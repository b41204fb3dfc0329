/*
 * Exposes a ConcurrentDictionary through the IConcurrentDictionary interface, forwarding Count and
 * the three Try methods unchanged, so callers can depend on the interface and receive another
 * implementation.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Lantedor.DeviceIntegration.Protocol.Common.Concurrency
{
	public class ConcurrentDictionaryWrapper<TKey, TValue> : IConcurrentDictionary<TKey, TValue>
	{
		public ConcurrentDictionaryWrapper()
		{
			m_concurrentDictionary = new ConcurrentDictionary<TKey, TValue>();
		}

		/// <summary>
		/// Keys are compared with keyComparer; for example, a case-insensitive string comparer
		/// makes "A" and "a" the same key.
		/// </summary>
		public ConcurrentDictionaryWrapper(IEqualityComparer<TKey> keyComparer)
		{
			m_concurrentDictionary = new ConcurrentDictionary<TKey, TValue>(keyComparer);
		}

		/// <summary>
		/// The given dictionary is stored by reference, so changes made through the wrapper or the
		/// original are shared.
		/// </summary>
		public ConcurrentDictionaryWrapper(ConcurrentDictionary<TKey, TValue> concurrentDictionary)
		{
			Guard.ArgumentNotNull(concurrentDictionary, "concurrentDictionary");

			m_concurrentDictionary = concurrentDictionary;
		}

		public int Count => m_concurrentDictionary.Count;
		public bool TryAdd(TKey key, TValue value) => m_concurrentDictionary.TryAdd(key, value);
		public bool TryGetValue(TKey key, out TValue value) => m_concurrentDictionary.TryGetValue(key, out value);
		public bool TryRemove(TKey key, out TValue value) => m_concurrentDictionary.TryRemove(key, out value);

		private readonly ConcurrentDictionary<TKey, TValue> m_concurrentDictionary;
	}
}

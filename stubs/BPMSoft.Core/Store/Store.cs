// Stand-in for the host platform's API (not the real platform): only the members the parts call.
using System.Collections.Concurrent;

namespace BPMSoft.Core.Store
{
	public enum CacheLevel
	{
		ThreadSession
	}

	public static class Store
	{
		/// <summary>
		/// One in-process key/value cache per level.
		/// </summary>
		public static CacheLevels Cache { get; } = new CacheLevels();
	}

	public class CacheLevels
	{
		private readonly ConcurrentDictionary<CacheLevel, CacheStore> _stores = new ConcurrentDictionary<CacheLevel, CacheStore>();

		public CacheStore this[CacheLevel level] => _stores.GetOrAdd(level, l => new CacheStore());
	}

	/// <summary>
	/// Values by key; a missing key reads as null.
	/// </summary>
	public class CacheStore
	{
		private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();

		public object this[string key]
		{
			get => _values.TryGetValue(key, out object value) ? value : null;
			set => _values[key] = value;
		}
	}
}

/*
 * Stores key/value metadata for IIdentifiable objects, keyed by their Id, and keeps a weak
 * reference to one object per id so callers can get the live objects back. Every access first
 * calls GetMetaDataDictionary, which creates the id's inner dictionary on demand and releases the
 * lock before returning, so callers take their own reader or writer lock around the inner
 * dictionary. Objects that are not IIdentifiable get a throwaway dictionary, so writes to them are
 * lost and reads fall back to defaults. All access shares one ReaderWriterLock.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Velrato.Core.Interfaces;
using Velrato.ProcessChains;
using Velrato.Services.Interfaces;
using Velrato.Utils.Interfaces;
using Solbeno.Services.Interfaces;
using Solbeno.Types;
using Utils;
using Expression = System.Linq.Expressions.Expression;

namespace Solbeno.Serialisation
{
	[Serializable]
	class MetadataLocatorRegisterService : IMetadataLocatorService
	{
		/// <summary>
		/// Outer key is the object's Id; the inner map holds metadata key to value.
		/// </summary>
		readonly Dictionary<string, Dictionary<string, object>> m_metaDataByObject = new Dictionary<string, Dictionary<string, object>>();

		/// <summary>
		/// Maps an id to the object remembered for it, so GetAllObjects and GetMetadataContext can
		/// turn ids back into objects.
		/// </summary>
		readonly Dictionary<string, WeakReference> m_usedObjects = new Dictionary<string, WeakReference>();

		/// <summary>
		/// Not serialised, so it is null after deserialisation; GetLock recreates it on first use.
		/// </summary>
		[NonSerialized]
		ReaderWriterLock m_lock = new ReaderWriterLock();

		public string Id { get; set; }

		public T GetMetadata<T>(object key, string metaDataKey)
		{
			var dictionary = GetMetaDataDictionary(key);
			GetLock().AcquireReaderLock(100);
			try
			{
				return dictionary.ContainsKey(metaDataKey) ? (T) dictionary[metaDataKey] : default(T);
			}
			finally
			{
				GetLock().ReleaseReaderLock();
			}
		}

		/// <summary>
		/// Replaces this store's whole dictionary for each object the other service still holds
		/// alive.
		/// </summary>
		public void OverwriteMetadataWith(IMetadataLocatorService context)
		{
			foreach (var item in context.GetMetadataContext())
			{
				SetMetadata(item.Key, item.Value);
			}
		}

		/// <summary>
		/// Merges one object's entries from another service, overwriting keys already present and
		/// keeping the rest.
		/// </summary>
		public void Add(IMetadataLocatorService service, object key)
		{
			foreach (var data in service.GetMetadata(key))
			{
				Add(key, data.Key, data.Value);
			}
		}

		public void SetMetadata(object key, string metaDataKey, object value)
		{
			Add(key, metaDataKey, value);
		}

		public void Add(object key, string metaDataKey, object value)
		{
			var dictionary = GetMetaDataDictionary(key);

			GetLock().AcquireWriterLock(100);
			if (!dictionary.ContainsKey(metaDataKey))
			{
				dictionary.Add(metaDataKey, value);
				RememberObject(key);
			}
			else
			{
				dictionary[metaDataKey] = value;
			}
			GetLock().ReleaseWriterLock();
		}

		/// <summary>
		/// Returns only targets that are still alive; collected entries stay in the map but are
		/// skipped.
		/// </summary>
		public IList<object> GetAllObjects()
		{
			var result = new List<object>();
			GetLock().AcquireReaderLock(100);
			foreach (var kvp in m_usedObjects)
			{
				if (kvp.Value.IsAlive)
				{
					result.Add(kvp.Value.Target);
				}
			}
			GetLock().ReleaseReaderLock();
			return result;
		}

		/// <summary>
		/// Clears the dictionary before copying, so keys absent from metaData are removed.
		/// </summary>
		public void SetMetadata(object key, Dictionary<string, object> metaData)
		{
			var dictionary = GetMetaDataDictionary(key);
			GetLock().AcquireWriterLock(100);
			dictionary.Clear();
			foreach (var kv in metaData)
			{
				dictionary.Add(kv.Key, kv.Value);
				RememberObject(key);
			}
			GetLock().ReleaseWriterLock();
		}

		void RememberObject(object key)
		{
			var id = GetId(key);
			// One object per id is kept, replaced only once collected, held weakly so this store
			// does not keep it alive.
			if (id != string.Empty && (!m_usedObjects.ContainsKey(id) || !m_usedObjects[id].IsAlive))
			{
				m_usedObjects[id] = new WeakReference(key);
			}
		}

		public Dictionary<object, Dictionary<string, object>> GetMetadataContext()
		{
			GetLock().AcquireReaderLock(100);
			try
			{
				var result = new Dictionary<object, Dictionary<string, object>>();
				foreach (var kvp in m_metaDataByObject)
				{
					// Every id must have a remembered object; an id that RememberObject skipped,
					// such as an empty Id, makes this throw.
					if (kvp.Key == null || !m_usedObjects.ContainsKey(kvp.Key))
					{
						throw new Exception("Tried to access metadata of a non-existent object");
					}
					var reference = m_usedObjects[kvp.Key];
					if (!reference.IsAlive)
					{
						// rencently dereferenced, skip
						continue;
					}
					result.Add(reference.Target, kvp.Value);
				}
				return result;
			}
			catch
			{
				throw;
			}
			finally
			{
				GetLock().ReleaseReaderLock();
			}
		}

		string GetId(object obj)
		{
			if (obj is IIdentifiable)
				return (obj as IIdentifiable).Id;

			return string.Empty;
		}

		/// <summary>
		/// Holds the writer lock only while finding or creating the entry.
		/// </summary>
		Dictionary<string, object> GetMetaDataDictionary(object obj)
		{
			if (!(obj is IIdentifiable))
				return new Dictionary<string, object>(); // we want to silently ignore this case

			string id = (obj as IIdentifiable).Id;
			// lock the object
			GetLock().AcquireWriterLock(100);
			if (!m_metaDataByObject.ContainsKey(id))
			{
				m_metaDataByObject.Add(id, new Dictionary<string, object>());
				RememberObject(obj);
			}
			Dictionary<string, object> result = m_metaDataByObject[id];
			GetLock().ReleaseWriterLock();
			return result;
		}

		/// <summary>
		/// Stores the default on the first read, so later calls return the stored value whatever
		/// default they pass. For a missing key, a first call with default 5 stores 5, and a later
		/// call with default 9 still returns 5.
		/// </summary>
		public T GetMetadata<T>(object key, string metaDataKey, T defaultValue)
		{
			var dictionary = GetMetaDataDictionary(key);
			GetLock().AcquireReaderLock(100);
			if (!dictionary.ContainsKey(metaDataKey))
			{
				GetLock().ReleaseReaderLock();
				GetLock().AcquireWriterLock(100);
				// Checked again because another thread may add the key between releasing the
				// reader lock and getting the writer lock.
				if (!dictionary.ContainsKey(metaDataKey))
					dictionary.Add(metaDataKey, defaultValue);
				GetLock().ReleaseWriterLock();
			}
			else
				GetLock().ReleaseReaderLock();

			GetLock().AcquireReaderLock(100);
			try
			{
				return (T)dictionary[metaDataKey];
			}
			finally
			{
				GetLock().ReleaseReaderLock();
			}
		}

		public KeyValuePair<string, object>[] GetMetadata(object key)
		{
			var dictionary = GetMetaDataDictionary(key);
			GetLock().AcquireReaderLock(100);
			try
			{
				// Copies the entries under the reader lock, so callers iterate a snapshot rather
				// than the live dictionary.
				return new List<KeyValuePair<string, object>>(dictionary).ToArray();
			}
			finally
			{
				GetLock().ReleaseReaderLock();
			}
		}


		ReaderWriterLock GetLock()
		{
			if(m_lock == null)
			{
				m_lock = new ReaderWriterLock();	
			}
			return m_lock;
		}

		/// <summary>
		/// Returns true only for IIdentifiable keys with at least one entry; calling it creates an
		/// empty entry for an id it has not seen.
		/// </summary>
		public bool HasMetadata(object key)
		{
			return GetMetaDataDictionary(key).Count > 0;
		}

		public bool HasMetadata(object key, string metaDataKey)
		{
			var dictionary = GetMetaDataDictionary(key);
			return dictionary.ContainsKey(metaDataKey);
		}
	}
}

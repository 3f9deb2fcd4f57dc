/*
 * Holds a FIFO queue of deferred method calls. After each Enqueue, Clear and non-null Dequeue, the
 * queue is written as a JSON array to user settings under the given key and then flushed. The
 * constructor that takes a persistence manager restores that array. ProcessActionsAsync replays
 * items in order against an owner object, holding an async lock while it runs. An item is removed
 * only after its call has succeeded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using CyveZo.XPlatform.CloudCommonData.Models;

using Common;
using Common.Logging;
using static Common.Logging.LogProvider;
using Newtonsoft.Json;
using Persistence;

namespace Cloud
{
	class CloudActionQueue: IEnumerable<CloudActionQueueItem>
	{
		private static readonly ILogger logger = LogManager.GetLogger<CloudActionQueue>();

		private readonly IPersistenceManager _persistenceManager;
		private readonly string _key;

		private readonly Queue<CloudActionQueueItem> _innerQueue;

		private readonly AsyncLock _lock = new AsyncLock();

		/// <summary>
		/// No persistence manager is set here, so the null-conditional calls in SaveData do nothing
		/// and this queue exists only in memory.
		/// </summary>
		public CloudActionQueue()
        {
            _innerQueue = new Queue<CloudActionQueueItem>();
        }

		public CloudActionQueue(IPersistenceManager persistenceManager, string key)
		{
			_persistenceManager = persistenceManager;
			_key = key;

			// A restore failure, such as unreadable JSON, is logged and the queue starts empty.
			// The stored data is replaced at the next save.
			try
			{
				_innerQueue = LoadData();
			}
			catch (Exception ex)
			{
				logger.Error(ex, "While restoring queue");
				_innerQueue = new Queue<CloudActionQueueItem>();
			}
			logger.Trace("Data loaded");
		}

		public int Count
		{
			get { return _innerQueue.Count; }
		}

		public IEnumerator<CloudActionQueueItem> GetEnumerator()
		{
			return _innerQueue.GetEnumerator();
		}

		public void Clear()
		{
			_innerQueue.Clear();
			SaveData();
		}

		public bool Contains(CloudActionQueueItem item)
		{
			return _innerQueue.Contains(item);
		}

		/// <summary>
		/// Queue.Dequeue throws InvalidOperationException when the queue is empty. Saving is
		/// skipped when the removed item is null.
		/// </summary>
		public CloudActionQueueItem Dequeue()
		{
			var result = _innerQueue.Dequeue();
			if (result != null)
			{
				SaveData();
			}
			return result;
		}

		/// <summary>
		/// These delegates fix the signatures that are queued. The trailing bool receives true from
		/// the Enqueue helpers below, so a replayed call can tell it came from the queue.
		/// </summary>
		internal delegate Task SetRFTStatusAsyncDelegate(string rftId, RFTStatus status, HearingInstrumentInfo infoR,
			HearingInstrumentInfo infoL, bool fromQueue);

		internal delegate Task UpdateRfuStatusAsyncDelegate(RemoteFirmwareUpdateDataModel newStatus, bool fromQueue);

		/// <summary>
		/// The item is persisted right away. The method is stored as a signature string and the
		/// parameters as JSON, not as live objects.
		/// </summary>
		public CloudActionQueueItem Enqueue(MethodInfo method, object[] parameters)
		{
			var item = new CloudActionQueueItem(method, parameters);
			_innerQueue.Enqueue(item);
			SaveData();
			return item;
		}

		public CloudActionQueueItem Enqueue(Delegate method, object[] parameters)
		{
			var item = new CloudActionQueueItem(method, parameters);
			_innerQueue.Enqueue(item);
			SaveData();
			return item;
		}

		public CloudActionQueueItem Peek()
		{
			return _innerQueue.Peek();
		}

		public CloudActionQueueItem[] ToArray()
		{
			return _innerQueue.ToArray();
		}

		/// <summary>
		/// Only frees memory and does not save, because the contents are unchanged.
		/// </summary>
		public void TrimExcess()
		{
			_innerQueue.TrimExcess();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		private Queue<CloudActionQueueItem> LoadData()
		{
			// A missing or empty setting yields an empty queue.
			var jsonData = _persistenceManager?.GetUserSettingAsString(_key);
			if (string.IsNullOrEmpty(jsonData))
			{
				return new Queue<CloudActionQueueItem>();
			}
			return new Queue<CloudActionQueueItem>(
				JsonConvert.DeserializeObject<CloudActionQueueItem[]>(jsonData));
		}

		private void SaveData()
		{
			// Flushing after every write keeps the stored queue in step with memory across
			// restarts.
			_persistenceManager?.SetUserSetting(_key, JsonConvert.SerializeObject(_innerQueue.ToArray()));
			_persistenceManager?.FlushUserSettings();
		}

		internal async Task ProcessActionsAsync(object owner)
		{
			// The lock lets only one replay run at a time, so two runs cannot execute the same
			// head item.
			using (await _lock.LockAsync())
			{
				logger.Trace("Processing offline queue…");

				var itemCounter = 1;
				try
				{
					while (Count > 0)
					{
						// Runs the head item, then removes it. A throwing call stays at the head
						// and stops the loop, so later items wait for the next run. With three
						// items and the second failing, the first is removed and the log reads
						// item #2 of 2.
						await Peek().RunAsync(owner);
						Dequeue();
						logger.Trace("Offline queue successfully ran item #{0}", itemCounter);
						itemCounter++;
					}
				}
				catch (Exception exception)
				{
					logger.Warn(exception, "Failed to empty offline queue at item #{0} of {1}", itemCounter, Count);
				}
			}
		}

		internal void EnqueueUpdateRfuStatusAsync(UpdateRfuStatusAsyncDelegate del,
			RemoteFirmwareUpdateDataModel newStatus)
		{
			Enqueue(del, new object[] {newStatus, true});
		}

		internal void EnqueueSetRFTStatusAsync(SetRFTStatusAsyncDelegate del, string rftId, RFTStatus status,
			HearingInstrumentInfo infoR, HearingInstrumentInfo infoL)
		{
			Enqueue(del, new object[] {rftId, status, infoR, infoL, true});
		}
	}
}

/*
 * Keeps a first-in, first-out queue of deferred method calls and can persist it. Each item stores
 * a method's ToString signature and its arguments as JSON. After every change the whole queue is
 * written as a JSON array under a user-setting key, and the keyed constructor reads that array
 * back. ProcessActionsAsync replays items in order against an owner object, finds each method by
 * signature through reflection, and removes an item only after its call has completed. The typed
 * Enqueue helpers append true as the last argument, which matches the delegates' fromQueue
 * parameter.
 */
using Newtonsoft.Json;
using CyveZo.App.Common;
using CyveZo.App.Common.Logging;
using CyveZo.App.Persistence;
using CyveZo.App.Cloud.Extensions;
using CyveZo.XPlatform.CloudCommonData.Models;
using static CyveZo.App.Cloud.CloudActionQueue;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;


namespace CyveZo.App.Cloud
{
    internal class CloudActionQueue : IEnumerable<CloudActionQueueItem>
    {
        /// <summary>
        /// Each delegate ends with bool fromQueue. The Enqueue helpers at the end of the class
        /// always pass true there.
        /// </summary>
        internal delegate Task UpdateRfuStatusAsyncDelegate(RemoteFirmwareUpdateDataModel newStatus, bool fromQueue);
        internal delegate Task UpdateHIMessageStatusAsyncDelegate(HIMessageStatusUpdateModel hiMessage, bool fromQueue);
        internal delegate Task SetRFTStatusAsyncDelegate(string rftId, RFTStatus status, HearingInstrumentInfo infoR, HearingInstrumentInfo infoL, bool fromQueue);

        private static readonly ILogger Logger = LogProvider.LogManager.GetLogger<CloudActionQueue>();

        /// <summary>
        /// Null when the parameterless constructor is used. LoadData and SaveData then do nothing,
        /// so the queue lives only in memory.
        /// </summary>
        private readonly IPersistenceManager _persistenceManager;
        private readonly string _key;
        private readonly Queue<CloudActionQueueItem> _innerQueue;
        /// <summary>
        /// Only ProcessActionsAsync takes this lock, so two replays cannot run at the same time.
        /// Enqueue, Dequeue and the other members do not take it.
        /// </summary>
        private readonly AsyncLock _lock = new AsyncLock();

        public CloudActionQueue()
        {
            _innerQueue = new Queue<CloudActionQueueItem>();
        }

        /// <summary>
        /// If restoring fails, for example because the stored JSON cannot be parsed, the error is
        /// logged and the queue starts empty. The stored value stays as it was until the next save
        /// overwrites it.
        /// </summary>
        public CloudActionQueue(IPersistenceManager persistenceManager, string key)
        {
            _persistenceManager = persistenceManager;
            _key = key;

            // Load
            try
            {
                _innerQueue = LoadData();
            }
            catch (Exception e)
            {
                Logger.Error(e, $"While restoring queue");
                _innerQueue = new Queue<CloudActionQueueItem>();
            }

            Logger.Trace($"Data loaded");
        }

        public int Count { get { return _innerQueue.Count; } }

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
        /// Like Queue&lt;T&gt;.Dequeue, this throws InvalidOperationException when the queue is
        /// empty.
        /// </summary>
        public CloudActionQueueItem Dequeue()
        {
            var item = _innerQueue.Dequeue();

            if (item != null)
            {
                SaveData();
            }

            return item;
        }

        /// <summary>
        /// Each enqueue rewrites and flushes the entire stored array, not just the new item.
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
        /// Nothing is saved here because the queue's contents do not change.
        /// </summary>
        public void TrimExcess()
        {
            _innerQueue.TrimExcess();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// A missing or empty setting yields an empty queue. Otherwise the array is read back into
        /// a queue in its stored order.
        /// </summary>
        private Queue<CloudActionQueueItem> LoadData()
        {
            string json = _persistenceManager?.GetUserSettingAsString(_key);
            if (String.IsNullOrEmpty(json))
            {
                return new Queue<CloudActionQueueItem>();
            }
            else
            {
                return new Queue<CloudActionQueueItem>(JsonConvert.DeserializeObject<CloudActionQueueItem[]>(json));
            }
        }

        /// <summary>
        /// Writes the array in head-to-tail order, so LoadData rebuilds the same order.
        /// </summary>
        private void SaveData()
        {
            _persistenceManager?.SetUserSetting(_key, JsonConvert.SerializeObject(_innerQueue.ToArray(), Formatting.None));
            _persistenceManager?.FlushUserSettings();
        }

        /// <summary>
        /// Each item is peeked, run and only then dequeued, so a failing item stays at the head and
        /// is tried again on the next call. For example, with three items where the second throws,
        /// the first is removed, the log reads "item #2 of 2", and items two and three remain.
        /// </summary>
        internal async Task ProcessActionsAsync(Object owner)
        {
            using (await _lock.LockAsync())
            {
                Logger.Trace($"Processing offline queue…");
                int itemCounter = 1;
                try
                {
                    while (Count > 0)
                    {
                        await Peek().RunAsync(owner);
                        Dequeue();
                        Logger.Trace("Offline queue successfully ran item #{0}", itemCounter);
                        itemCounter++;
                    }
                }
                catch (System.Exception e)
                {
                    Logger.Warn(e, "Failed to empty offline queue at item #{0} of {1}", itemCounter, Count);
                }
            }
        }

        /// <summary>
        /// The trailing true fills the delegate's fromQueue parameter when the call is replayed.
        /// </summary>
        internal void EnqueueUpdateRfuStatusAsync(UpdateRfuStatusAsyncDelegate del, RemoteFirmwareUpdateDataModel newStatus)
        {
            Enqueue(del, new object[] { newStatus, true });
        }

        internal void EnqueueSetRFTStatusAsync(SetRFTStatusAsyncDelegate del, string rftId, RFTStatus status, HearingInstrumentInfo infoR, HearingInstrumentInfo infoL)
        {
            Enqueue(del, new object[] { rftId, status, infoR, infoL, true });
        }

        internal void EnqueueSetHIMessageStatusAsync(UpdateHIMessageStatusAsyncDelegate del, HIMessageStatusUpdateModel hIMessage)
        {
            Enqueue(del, new object[] { hIMessage, true } );
        }
    }

    internal partial class CloudActionQueueItem
    {
        /// <summary>
        /// Json.NET uses this private constructor when restoring a saved queue, then fills
        /// Signature and SerializedParameters through their setters.
        /// </summary>
        [JsonConstructor]
        private CloudActionQueueItem()
        {

        }

        /// <summary>
        /// Converts the delegate to the MethodInfo it targets. A null delegate passes null on, and
        /// the other constructor then throws ArgumentNullException.
        /// </summary>
        public CloudActionQueueItem(Delegate method, Object[] parameters) : this(method?.GetMethodInfo(), parameters)
        {

        }

        internal CloudActionQueueItem(MethodInfo method, Object[] parameters)
        {
            if (method == null) throw new ArgumentNullException(nameof(method));

            Init(method, parameters);
        }

        /// <summary>
        /// The method is stored as its ToString text, not as a reference, so the saved queue is
        /// plain JSON. Null parameters leave SerializedParameters unset, and RunAsync then invokes
        /// the method with no argument array.
        /// </summary>
        private void Init(MethodInfo method, Object[] parameters)
        {
            Signature = method.ToString();
            if (parameters != null)
            {
                SerializedParameters = JsonConvert.SerializeObject(parameters);
            }
        }

        private void Init()
        {

        }

        public String SerializedParameters { get; set; }
        public String Signature { get; set; }

        public async Task RunAsync(Object owner)
        {
            if (owner == null) throw new ArgumentNullException(nameof(owner));

            // Json.NET reads an untyped object array back as general values, such as Int64 for
            // whole numbers and JObject for objects. The next steps convert them to the parameter
            // types.
            var parameterValues = String.IsNullOrEmpty(SerializedParameters) ? null : JsonConvert.DeserializeObject<Object[]>(SerializedParameters);
            MethodInfo mi = GetMethodInfo(owner);

            if (mi == null)
            {
                throw new ArgumentException("No method found with the signature \"" + (Signature ?? "<null>") + "\"", nameof(owner));
            }

            IEnumerable<object> convertedParameters = ConvertArgumentValuesToCorrectTypes(parameterValues, mi.GetParameters());
            // An exception thrown synchronously by the invoked method arrives wrapped in
            // TargetInvocationException. A failure inside a returned task surfaces when that task
            // is awaited below.
            object response = mi.Invoke(owner, convertedParameters?.ToArray());

            // Awaiting the returned task means the caller dequeues the item only after
            // asynchronous work has finished.
            if (response is Task task)
            {
                await task;
            }
            else
            {
                await Task.FromResult(response);
            }
        }

        /// <summary>
        /// Pairs values with parameters by position and converts each value to its declared type.
        /// Select is lazy, so the conversion actually runs when RunAsync calls ToArray.
        /// </summary>
        private IEnumerable<object> ConvertArgumentValuesToCorrectTypes(object[] parameterValues, ParameterInfo[] parmInfos)
        {
            if (parameterValues == null)
            {
                return null;
            }

            return parameterValues.Select((p, i) => ConvertWeaklyTypedValue(p, parmInfos[i].ParameterType));
        }

        /// <summary>
        /// Returns false for null. Otherwise returns true when obj's runtime type can be assigned
        /// to type.
        /// </summary>
        private static bool IsInstanceOfType(Type type, object obj)
        {
            return (obj != null) && type.GetTypeInfo().IsAssignableFrom(obj.GetType().GetTypeInfo());
        }

        /// <summary>
        /// Compares the stored text with ToString of every runtime method on the owner's actual
        /// type, public or not, inherited or declared, and returns the first match or null.
        /// </summary>
        private MethodInfo GetMethodInfo(object owner)
        {
            return owner.GetType().GetRuntimeMethods().FirstOrDefault(m => m.ToString().Equals(Signature));
        }

    }
}

/*
 * Stores a method call as the MethodInfo's ToString text plus JSON-serialized arguments. RunAsync
 * replays the call on a given owner. It looks for a runtime method on the owner's type with the
 * same text and converts each deserialized argument to that method's parameter type. It then
 * invokes the method and awaits the result when it is a Task.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Cloud
{
	partial class CloudActionQueueItem
	{
		/// <summary>
		/// Json.NET uses this constructor to rebuild queued items and then fills Signature and
		/// SerializedParameters through their setters.
		/// </summary>
		[JsonConstructor]
		private CloudActionQueueItem() {}

		/// <summary>
		/// Only the delegate's method is kept, not its target, so RunAsync later calls it on
		/// whatever owner it is given. A null delegate leads to ArgumentNullException in the next
		/// constructor.
		/// </summary>
		public CloudActionQueueItem(Delegate method, object[] parameters)
			: this(method?.GetMethodInfo(), parameters)
		{
		}

		internal CloudActionQueueItem(MethodInfo method, object[] parameters)
		{
			if (method == null)
				throw new ArgumentNullException(nameof(method));

			Init(method, parameters);
		}

		private void Init(MethodInfo method, object[] parameters)
		{
			// MethodInfo.ToString gives the return type, name and parameter types but not the
			// declaring type. So any owner type with a matching method can run the item.
			Signature = method.ToString();
			// With null parameters, SerializedParameters stays null and the call is replayed with
			// no arguments.
			if (parameters != null)
				SerializedParameters = JsonConvert.SerializeObject(parameters);
		}

		private void Init() {}

		public string SerializedParameters { get; set; }

		public string Signature { get; set; }

		public async Task RunAsync(object owner)
		{
			if (owner == null)
				throw new ArgumentNullException(nameof(owner));

			var parameterValues = string.IsNullOrEmpty(SerializedParameters)
				? null
				: JsonConvert.DeserializeObject<object[]>(SerializedParameters);

			var method = GetMethodInfo(owner);
			if (method == null)
				throw new ArgumentException($"No method found with the signature \"{Signature ?? "<null>"}\"", nameof(owner));

			var invokeableParameterValues = ConvertArgumentValuesToCorrectTypes(parameterValues, method.GetParameters());
			// Reflection wraps an exception thrown by the target in TargetInvocationException. An
			// argument count that does not match the method makes Invoke throw.
			var result = method.Invoke(owner, invokeableParameterValues?.ToArray());

			// Awaiting the Task lets asynchronous failures reach the queue, which then keeps the
			// item. Non-Task results are discarded.
			var task = result as Task;
			if (task != null)
				await task;
			else
				await Task.FromResult(result);
		}

		private IEnumerable<object> ConvertArgumentValuesToCorrectTypes(object[] parameterValues, ParameterInfo[] parmInfos)
		{
			if (parameterValues == null)
				return null;

			// Values are matched to parameters by position. Select is lazy, so conversion happens
			// when RunAsync calls ToArray.
			return parameterValues.Select((p, i) => ConvertWeaklyTypedValue(p, parmInfos[i].ParameterType));
		}
		/// <summary>
		/// JSON gives back longs, strings and JSON objects; a value that is not yet of the
		/// parameter type is read into it through JSON again.
		/// </summary>
		private static object ConvertWeaklyTypedValue(object value, Type type)
		{
			// For example, an int parameter of 5 comes back from JSON as long 5. Long is not
			// assignable to Int32, so it goes through JToken and returns as int 5.
			if (value == null || IsInstanceOfType(type, value))
				return value;
			return JToken.FromObject(value).ToObject(type);
		}
		private static bool IsInstanceOfType(Type type, object obj)
		{
			return obj != null && type.GetTypeInfo().IsAssignableFrom(obj.GetType().GetTypeInfo());
		}
		private MethodInfo GetMethodInfo(object owner)
		{
			return owner.GetType().GetRuntimeMethods().FirstOrDefault(mi => mi.ToString().Equals(Signature));
		}
	}
}

/*
 * Exposes a Java enum class to C# through JNI. Each static property reads one enum constant from
 * the Java class and wraps the returned reference in a managed DataType. ValueOf and Values call
 * the enum's static lookup methods in the same way. Every call resolves through the shared
 * _members table, which is keyed by the Java class name and this managed type. ByteSize forwards
 * to the Java instance method of whichever constant it is called on.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Xamarin.TensorFlow.Lite {
	// Metadata.xml XPath class reference: path="/api/package[@name='org.tensorflow.lite']/class[@name='DataType']"
	[global::Android.Runtime.Register ("org/tensorflow/lite/DataType", DoNotGenerateAcw=true)]
	public sealed class DataType : global::Java.Lang.Enum {
		/// <summary>
		/// Caches the JNI class lookup; every field read and method call below is resolved against
		/// it by a "name.signature" string.
		/// </summary>
		static readonly JniPeerMembers _members = new XAPeerMembers ("org/tensorflow/lite/DataType", typeof (DataType));

		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get { return _members; }
		}

		/// <summary>
		/// Reports the Java class handle that this wrapper stands for to the base type, taken from
		/// the same cached lookup as class_ref.
		/// </summary>
		protected override System.IntPtr ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		/// <summary>
		/// Reports the managed type registered with _members, which is DataType itself.
		/// </summary>
		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// Hides the base member with new and returns the same handle as ThresholdClass.
		/// </summary>
		internal static new IntPtr class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}

		/// <summary>
		/// Used when the runtime wraps an existing Java reference; transfer states whether the
		/// wrapper takes over ownership of that handle.
		/// </summary>
		internal DataType (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.tensorflow.lite']/class[@name='DataType']/method[@name='byteSize' and count(parameter)=0]"
		[Register ("byteSize", "()I", "")]
		public unsafe int ByteSize ()
		{
			 // Passes a null argument pointer because the "()I" signature takes no parameters, and
			 // returns the Java int unchanged.
			 return _members.InstanceMethods.InvokeAbstractInt32Method ("byteSize.()I", this, null);
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.tensorflow.lite']/class[@name='DataType']/method[@name='valueOf' and count(parameter)=1 and parameter[1][@type='java.lang.String']]"
		[Register ("valueOf", "(Ljava/lang/String;)Lorg/tensorflow/lite/DataType;", "")]
		public static unsafe global::Xamarin.TensorFlow.Lite.DataType ValueOf (string? p0)
		{
			// Creates a Java string local reference that must be freed after the call.
			IntPtr native_p0 = JNIEnv.NewString (p0);
			// The finally block deletes the string reference even when valueOf throws, so it does
			// not linger in the thread's local reference table.
			try {
				 // A one-slot stack array matches the single String parameter in the JNI
				 // signature.
				 JniArgumentValue* __args = stackalloc JniArgumentValue [1];
				 __args [0] = new JniArgumentValue (native_p0);
				JniObjectReference __result = _members.StaticMethods.InvokeObjectMethod ("valueOf.(Ljava/lang/String;)Lorg/tensorflow/lite/DataType;", __args);
				// TransferLocalRef hands the returned local reference to the wrapper, so no
				// separate delete is needed here.
				return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.DataType> (__result.Handle, JniHandleOwnership.TransferLocalRef);
			} finally {
				JNIEnv.DeleteLocalRef (native_p0);
			}
		}

		// Metadata.xml XPath method reference: path="/api/package[@name='org.tensorflow.lite']/class[@name='DataType']/method[@name='values' and count(parameter)=0]"
		[Register ("values", "()[Lorg/tensorflow/lite/DataType;", "")]
		public static unsafe global::Xamarin.TensorFlow.Lite.DataType[] Values ()
		{
			// The returned Java array reference is given to GetArray under TransferLocalRef, which
			// builds a managed DataType[] with one wrapper per element.
			return (global::Xamarin.TensorFlow.Lite.DataType[]) JNIEnv.GetArray (_members.StaticMethods.InvokeObjectMethod ("values.()[Lorg/tensorflow/lite/DataType;", null).Handle, JniHandleOwnership.TransferLocalRef, typeof (global::Xamarin.TensorFlow.Lite.DataType));
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='org.tensorflow.lite']/class[@name='DataType']/field[@name='BOOL']"
		[Register ("BOOL")]
		public static global::Xamarin.TensorFlow.Lite.DataType Bool {
			get {
				// The id joins the Java field name with its JNI type signature, and the lookup
				// needs both parts.
				const string __id = "BOOL.Lorg/tensorflow/lite/DataType;";

				// Each get performs a fresh JNI read, and nothing is cached in this class.
				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.DataType> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='org.tensorflow.lite']/class[@name='DataType']/field[@name='FLOAT32']"
		[Register ("FLOAT32")]
		public static global::Xamarin.TensorFlow.Lite.DataType Float32 {
			get {
				// Same pattern as Bool, only the field name in the id changes.
				const string __id = "FLOAT32.Lorg/tensorflow/lite/DataType;";

				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.DataType> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='org.tensorflow.lite']/class[@name='DataType']/field[@name='INT16']"
		[Register ("INT16")]
		public static global::Xamarin.TensorFlow.Lite.DataType Int16 {
			get {
				const string __id = "INT16.Lorg/tensorflow/lite/DataType;";

				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.DataType> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='org.tensorflow.lite']/class[@name='DataType']/field[@name='INT32']"
		[Register ("INT32")]
		public static global::Xamarin.TensorFlow.Lite.DataType Int32 {
			get {
				// Inside this class, Int32 names this property, so any use of the System type here
				// must be qualified.
				const string __id = "INT32.Lorg/tensorflow/lite/DataType;";

				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.DataType> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='org.tensorflow.lite']/class[@name='DataType']/field[@name='INT64']"
		[Register ("INT64")]
		public static global::Xamarin.TensorFlow.Lite.DataType Int64 {
			get {
				const string __id = "INT64.Lorg/tensorflow/lite/DataType;";

				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.DataType> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='org.tensorflow.lite']/class[@name='DataType']/field[@name='INT8']"
		[Register ("INT8")]
		public static global::Xamarin.TensorFlow.Lite.DataType Int8 {
			get {
				const string __id = "INT8.Lorg/tensorflow/lite/DataType;";

				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.DataType> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='org.tensorflow.lite']/class[@name='DataType']/field[@name='STRING']"
		[Register ("STRING")]
		public static global::Xamarin.TensorFlow.Lite.DataType String {
			get {
				// Inside this class, an unqualified String names this property, so the code uses
				// the string keyword for text.
				const string __id = "STRING.Lorg/tensorflow/lite/DataType;";

				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.DataType> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		// Metadata.xml XPath field reference: path="/api/package[@name='org.tensorflow.lite']/class[@name='DataType']/field[@name='UINT8']"
		[Register ("UINT8")]
		public static global::Xamarin.TensorFlow.Lite.DataType Uint8 {
			get {
				// The id keeps the signature "Lorg/tensorflow/lite/DataType;" as in every other
				// constant, and a mismatch would make the field lookup fail.
				const string __id = "UINT8.Lorg/tensorflow/lite/DataType;";

				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.DataType> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

	}
}

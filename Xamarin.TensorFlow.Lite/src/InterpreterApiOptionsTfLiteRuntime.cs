/*
 * Binds the Java enum InterpreterApi$Options$TfLiteRuntime as a class nested in
 * InterpreterApiOptions. Its values come from the Java enum's static fields rather than being
 * defined in C#. Each static property fetches one constant by field name and signature through
 * _members and wraps it. ValueOf and Values call the enum's static Java methods.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Xamarin.TensorFlow.Lite;

public partial class InterpreterApiOptions {

	[global::Android.Runtime.Register ("org/tensorflow/lite/InterpreterApi$Options$TfLiteRuntime", DoNotGenerateAcw=true)]
	public sealed class TfLiteRuntime : global::Java.Lang.Enum {

		/// <summary>
		/// JNI lookup table for the enum class. It is separate from the outer class's _members, so
		/// field and method lookups here target the enum.
		/// </summary>
		static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("org/tensorflow/lite/InterpreterApi$Options$TfLiteRuntime", typeof (TfLiteRuntime));

		/// <summary>
		/// Each get performs a JNI static field read. Nothing is cached in C#, and the result is
		/// typed nullable.
		/// </summary>
		[global::Android.Runtime.Register ("FROM_APPLICATION_ONLY")]
		public static global::Xamarin.TensorFlow.Lite.InterpreterApiOptions.TfLiteRuntime? FromApplicationOnly {
			get {
				const string __id = "FROM_APPLICATION_ONLY.Lorg/tensorflow/lite/InterpreterApi$Options$TfLiteRuntime;";

				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions.TfLiteRuntime> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		[global::Android.Runtime.Register ("FROM_SYSTEM_ONLY")]
		public static global::Xamarin.TensorFlow.Lite.InterpreterApiOptions.TfLiteRuntime? FromSystemOnly {
			get {
				const string __id = "FROM_SYSTEM_ONLY.Lorg/tensorflow/lite/InterpreterApi$Options$TfLiteRuntime;";

				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions.TfLiteRuntime> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}
		[global::Android.Runtime.Register ("PREFER_SYSTEM_OVER_APPLICATION")]
		public static global::Xamarin.TensorFlow.Lite.InterpreterApiOptions.TfLiteRuntime? PreferSystemOverApplication {
			get {
				const string __id = "PREFER_SYSTEM_OVER_APPLICATION.Lorg/tensorflow/lite/InterpreterApi$Options$TfLiteRuntime;";

				var __v = _members.StaticFields.GetObjectValue (__id);
				return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions.TfLiteRuntime> (__v.Handle, JniHandleOwnership.TransferLocalRef);
			}
		}

		/// <summary>
		/// JNI handle of the enum class; it hides the inherited member in the same way as class_ref
		/// in the outer class.
		/// </summary>
		internal new static nint class_ref {
			get {
				return _members.JniPeerType.PeerReference.Handle;
			}
		}


		public override global::Java.Interop.JniPeerMembers JniPeerMembers {
			get {
				return _members;
			}
		}

		protected override nint ThresholdClass {
			get { return _members.JniPeerType.PeerReference.Handle; }
		}

		protected override global::System.Type ThresholdType {
			get { return _members.ManagedPeerType; }
		}

		/// <summary>
		/// The constructor is internal, so code outside this assembly cannot create new enum values
		/// and only wraps existing Java constants.
		/// </summary>
		internal TfLiteRuntime (nint javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer)
		{
		}

		/// <summary>
		/// Converts name to a Java string and calls the enum's static valueOf. The temporary string
		/// reference is deleted in finally, so it is released even when valueOf throws for a name
		/// that matches no constant, as standard Java enums do.
		/// </summary>
		[global::Android.Runtime.Register ("valueOf", "(Ljava/lang/String;)Lorg/tensorflow/lite/InterpreterApi$Options$TfLiteRuntime;", "")]
		public static unsafe global::Xamarin.TensorFlow.Lite.InterpreterApiOptions.TfLiteRuntime ValueOf (string name)
		{
			const string __id = "valueOf.(Ljava/lang/String;)Lorg/tensorflow/lite/InterpreterApi$Options$TfLiteRuntime;";
			var native_name = JNIEnv.NewString (name);
			try {
				global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
				__args [0] = new global::Java.Interop.JniArgumentValue (native_name);
				var __rm = _members.StaticMethods.InvokeObjectMethod (__id, __args);
				return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions.TfLiteRuntime> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
			} finally {
				JNIEnv.DeleteLocalRef (native_name);
			}
		}

		/// <summary>
		/// Calls the enum's static values() method and converts the returned Java array into a
		/// managed TfLiteRuntime array. The cast is needed because JNIEnv.GetArray returns Array.
		/// </summary>
		[global::Android.Runtime.Register ("values", "()[Lorg/tensorflow/lite/InterpreterApi$Options$TfLiteRuntime;", "")]
		public static unsafe global::Xamarin.TensorFlow.Lite.InterpreterApiOptions.TfLiteRuntime[]? Values ()
		{
			const string __id = "values.()[Lorg/tensorflow/lite/InterpreterApi$Options$TfLiteRuntime;";
			var __rm = _members.StaticMethods.InvokeObjectMethod (__id, null);
			return (TfLiteRuntime[]?) JNIEnv.GetArray (__rm.Handle, JniHandleOwnership.TransferLocalRef, typeof (TfLiteRuntime));
		}
	}
}

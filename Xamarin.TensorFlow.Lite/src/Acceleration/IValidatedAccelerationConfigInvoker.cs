/*
 * Wraps a Java object that implements the ValidatedAccelerationConfig interface so managed code
 * can call its apply and serialize methods, and lets Java reach managed implementations of the
 * same interface. The constructor first checks that the handle is an instance of that interface,
 * then keeps a global reference to the object's runtime class in class_ref. Method IDs are looked
 * up against that class on first use and cached per instance. Dispose releases the class reference
 * before the base object releases the instance handle. The static n_ methods run when Java calls
 * into a managed implementation: they resolve the managed peer and forward the call.
 */
using System;
using Android.Runtime;
using Java.Interop;
using Java.Lang;

namespace Xamarin.TensorFlow.Lite.Acceleration
{
    [global::Android.Runtime.Register ("org/tensorflow/lite/acceleration/ValidatedAccelerationConfig", DoNotGenerateAcw=true)]
    internal class IValidatedAccelerationConfigInvoker : Java.Lang.Object, IValidatedAccelerationConfig
    {
        /// <summary>
        /// Shared by all instances; it names the interface class, which java_class_ref exposes for
        /// the instance check in Validate.
        /// </summary>
        static readonly JniPeerMembers _members = new XAPeerMembers ("org/tensorflow/lite/acceleration/ValidatedAccelerationConfig", typeof (IValidatedAccelerationConfigInvoker));

        static IntPtr java_class_ref {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        public override global::Java.Interop.JniPeerMembers JniPeerMembers {
            get { return _members; }
        }

        protected override IntPtr ThresholdClass {
            // Returns the wrapped object's runtime class, not the interface class held by
            // _members.
            get { return class_ref; }
        }

        protected override global::System.Type ThresholdType {
            get { return _members.ManagedPeerType; }
        }

        IntPtr class_ref;
        new public static global::Xamarin.TensorFlow.Lite.Acceleration.IValidatedAccelerationConfig GetObject (IntPtr handle, JniHandleOwnership transfer)
        {
            return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.Acceleration.IValidatedAccelerationConfig> (handle, transfer)!;
        }

        /// <summary>
        /// Runs inside the base initializer, so a handle of the wrong type is rejected with an
        /// InvalidCastException naming its actual Java class before the base constructor runs.
        /// </summary>
        static IntPtr Validate (IntPtr handle)
        {
            if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
                throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
                        JNIEnv.GetClassNameFromInstance (handle), "org.tensorflow.lite.acceleration.ValidatedAccelerationConfig"));
            return handle;
        }

        protected override void Dispose (bool disposing)
        {
            // The class reference is deleted at most once; zeroing it makes a repeated Dispose
            // skip the delete.
            if (this.class_ref != IntPtr.Zero)
                JNIEnv.DeleteGlobalRef (this.class_ref);
            this.class_ref = IntPtr.Zero;
            base.Dispose (disposing);
        }

        public IValidatedAccelerationConfigInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
        {
            // The local class reference is only valid in the current JNI frame, so a global copy
            // is kept and the local one is freed at once.
            IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
            class_ref = JNIEnv.NewGlobalRef (local_ref);
            JNIEnv.DeleteLocalRef (local_ref);
        }

        static Delegate cb_apply_Lorg_tensorflow_lite_InterpreterApi_Options_;
#pragma warning disable 0169
        static Delegate GetApply_Lorg_tensorflow_lite_InterpreterApi_Options_Handler ()
        {
            if (cb_apply_Lorg_tensorflow_lite_InterpreterApi_Options_ == null)
                cb_apply_Lorg_tensorflow_lite_InterpreterApi_Options_ = JNINativeWrapper.CreateDelegate ((Action<IntPtr, IntPtr, IntPtr>) n_Apply_Lorg_tensorflow_lite_InterpreterApi_Options_);
            return cb_apply_Lorg_tensorflow_lite_InterpreterApi_Options_;
        }

        static void n_Apply_Lorg_tensorflow_lite_InterpreterApi_Options_ (IntPtr jnienv, IntPtr native__this, IntPtr native_options)
        {
            // DoNotTransfer because the references passed in by the JNI call belong to the caller
            // and must not be released here.
            var __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.Acceleration.IValidatedAccelerationConfig> (jnienv, native__this, JniHandleOwnership.DoNotTransfer);
            var options = global::Java.Lang.Object.GetObject<InterpreterApiOptions> (native_options, JniHandleOwnership.DoNotTransfer);
            __this.Apply (options);
        }
#pragma warning restore 0169

        IntPtr id_apply_Lorg_tensorflow_lite_InterpreterApi_Options_;

        public unsafe void Apply (InterpreterApiOptions options)
        {
            // The method ID is resolved on the object's own class on the first call and reused for
            // later calls on this instance.
            if (id_apply_Lorg_tensorflow_lite_InterpreterApi_Options_ == IntPtr.Zero)
                id_apply_Lorg_tensorflow_lite_InterpreterApi_Options_ = JNIEnv.GetMethodID (class_ref, "apply", "(Lorg/tensorflow/lite/InterpreterApi$Options;)V");
            JValue* __args = stackalloc JValue [1];
            __args [0] = new JValue (options);
            JNIEnv.CallVoidMethod (Handle, id_apply_Lorg_tensorflow_lite_InterpreterApi_Options_, __args);
        }

        static Delegate cb_serialize;
#pragma warning disable 0169
        static Delegate GetSerializeHandler ()
        {
            if (cb_serialize == null)
                cb_serialize = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_Serialize);
            return cb_serialize;
        }

        static IntPtr n_Serialize (IntPtr jnienv, IntPtr native__this)
        {
            global::Xamarin.TensorFlow.Lite.Acceleration.IValidatedAccelerationConfig __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.Acceleration.IValidatedAccelerationConfig> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            // Copies the managed result into a new Java byte array and returns that array's local
            // reference to the Java caller.
            return JNIEnv.NewArray (__this.Serialize ());
        }
#pragma warning restore 0169

        IntPtr id_serialize;
        public unsafe byte[] Serialize ()
        {
            if (id_serialize == IntPtr.Zero)
                id_serialize = JNIEnv.GetMethodID (class_ref, "serialize", "()[B");
            // TransferLocalRef hands the returned reference to GetArray, which copies the Java
            // array into a managed byte[] and releases the reference.
            return (byte[]) JNIEnv.GetArray (JNIEnv.CallObjectMethod (Handle, id_serialize), JniHandleOwnership.TransferLocalRef, typeof (byte));
        }

    }
}

/*
 * Exposes the Java Tensor interface and its nested QuantizationParams class to managed code.
 * ITensor lists the Java methods with their JNI signatures. ITensorInvoker implements them over a
 * Java object handle by calling each method through a lazily cached method ID and converting the
 * result: ints are returned directly, strings and arrays are copied into managed values, and
 * objects are wrapped as managed peers. Each Register attribute also names a handler getter on
 * ITensorInvoker whose delegate forwards Java calls to a managed ITensor implementation.
 * TensorQuantizationParams uses the JniPeerMembers helper instead, which resolves methods from a
 * name-and-signature key such as getScale.()F.
 */
using System;
using Android.Runtime;
using Java.Interop;
using Java.Lang;

namespace Xamarin.TensorFlow.Lite
{
    // Metadata.xml XPath class reference: path="/api/package[@name='org.tensorflow.lite']/interface[@name='Tensor']"
    [Register ("org/tensorflow/lite/Tensor", "", "Xamarin.TensorFlow.Lite.ITensorInvoker")]
    public interface ITensor : IJavaObject
    {
        /// <summary>
        /// The signature ()Ljava/nio/ByteBuffer; means no arguments and a java.nio.ByteBuffer
        /// result; the third argument names the handler getter and the invoker type that supplies
        /// it.
        /// </summary>
        [Register ("asReadOnlyBuffer", "()Ljava/nio/ByteBuffer;", "GetAsReadOnlyBufferHandler:Xamarin.TensorFlow.Lite.ITensorInvoker, org.tensorflow.tensorflow-lite-api")]
        Java.Nio.ByteBuffer AsReadOnlyBuffer ();

        [Register ("dataType", "()Lorg/tensorflow/lite/DataType;", "GetDataTypeHandler:Xamarin.TensorFlow.Lite.ITensorInvoker, org.tensorflow.tensorflow-lite-api")]
        DataType DataType ();

        [Register ("index", "()I", "GetIndexHandler:Xamarin.TensorFlow.Lite.ITensorInvoker, org.tensorflow.tensorflow-lite-api")]
        int Index ();

        [Register ("name", "()Ljava/lang/String;", "GetNameHandler:Xamarin.TensorFlow.Lite.ITensorInvoker, org.tensorflow.tensorflow-lite-api")]
        string Name ();

        [Register ("numBytes", "()I", "GetNumBytesHandler:Xamarin.TensorFlow.Lite.ITensorInvoker, org.tensorflow.tensorflow-lite-api")]
        int NumBytes ();

        [Register ("numDimensions", "()I", "GetNumDimensionsHandler:Xamarin.TensorFlow.Lite.ITensorInvoker, org.tensorflow.tensorflow-lite-api")]
        int NumDimensions ();

        [Register ("numElements", "()I", "GetNumElementsHandler:Xamarin.TensorFlow.Lite.ITensorInvoker, org.tensorflow.tensorflow-lite-api")]
        int NumElements ();

        [Register ("quantizationParams", "()Lorg/tensorflow/lite/Tensor$QuantizationParams;", "GetQuantizationParamsHandler:Xamarin.TensorFlow.Lite.ITensorInvoker, org.tensorflow.tensorflow-lite-api")]
        global::Xamarin.TensorFlow.Lite.TensorQuantizationParams QuantizationParams ();

        [Register ("shape", "()[I", "GetShapeHandler:Xamarin.TensorFlow.Lite.ITensorInvoker, org.tensorflow.tensorflow-lite-api")]
        int[] Shape ();

        [Register ("shapeSignature", "()[I", "GetShapeSignatureHandler:Xamarin.TensorFlow.Lite.ITensorInvoker, org.tensorflow.tensorflow-lite-api")]
        int[] ShapeSignature ();
    }

    // Metadata.xml XPath class reference: path="/api/package[@name='org.tensorflow.lite']/interface[@name='Tensor']/class[@name='QuantizationParams']"
    [global::Android.Runtime.Register ("org/tensorflow/lite/Tensor$QuantizationParams", DoNotGenerateAcw=true)]
    public class TensorQuantizationParams : Java.Lang.Object
    {
        /// <summary>
        /// Callback delegate created on the first request and then shared by every instance.
        /// </summary>
        static Delegate cb_getScale;
#pragma warning disable 0169
        static Delegate GetGetScaleHandler ()
        {
            if (cb_getScale == null)
                cb_getScale = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, float>) n_GetScale);
            return cb_getScale;
        }

        /// <summary>
        /// Entry point for Java calls to getScale on a managed object; it reads the virtual Scale
        /// property, so a subclass override of Scale answers the call.
        /// </summary>
        static float n_GetScale (IntPtr jnienv, IntPtr native__this)
        {
            global::Xamarin.TensorFlow.Lite.TensorQuantizationParams __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.TensorQuantizationParams> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            return __this.Scale;
        }
#pragma warning restore 0169

        static Delegate cb_getZeroPoint;
#pragma warning disable 0169
        static Delegate GetGetZeroPointHandler ()
        {
            if (cb_getZeroPoint == null)
                cb_getZeroPoint = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_GetZeroPoint);
            return cb_getZeroPoint;
        }

        /// <summary>
        /// Same pattern as n_GetScale, returning the int read from ZeroPoint.
        /// </summary>
        static int n_GetZeroPoint (IntPtr jnienv, IntPtr native__this)
        {
            global::Xamarin.TensorFlow.Lite.TensorQuantizationParams __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.TensorQuantizationParams> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            return __this.ZeroPoint;
        }
#pragma warning restore 0169

        /// <summary>
        /// (FI)V is the JNI signature of a constructor that takes a float and an int and returns
        /// nothing.
        /// </summary>
        [Register (".ctor", "(FI)V", "")]
        public unsafe TensorQuantizationParams (float scale, int zeroPoint)
            : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
        {
            // If a handle is already set at this point, the constructor returns without creating
            // another Java object.
            if (Handle != IntPtr.Zero)
                return;

            // Arguments are passed by position in the order the (FI)V signature lists them: scale
            // first, then zeroPoint.
            JniArgumentValue* __args = stackalloc JniArgumentValue [2];
            __args [0] = new JniArgumentValue (scale);
            __args [1] = new JniArgumentValue (zeroPoint);
            // Passing the runtime type makes creation follow the actual, possibly derived, managed
            // type. The handle is attached with SetHandle before FinishCreateInstance completes
            // construction with the same arguments.
            var __r = _members.InstanceMethods.StartCreateInstance ("(FI)V", this.GetType (), __args);
            SetHandle (__r.Handle, JniHandleOwnership.TransferLocalRef);
            _members.InstanceMethods.FinishCreateInstance ("(FI)V", this, __args);
        }

        /// <summary>
        /// Hides the base class's members with ones bound to Tensor$QuantizationParams, the JNI
        /// form of the nested class name.
        /// </summary>
        static new readonly JniPeerMembers _members = new XAPeerMembers ("org/tensorflow/lite/Tensor$QuantizationParams", typeof (TensorQuantizationParams));

        internal static IntPtr class_ref {
            get {
                return _members.JniPeerType.PeerReference.Handle;
            }
        }

        public override global::Java.Interop.JniPeerMembers JniPeerMembers {
            get { return _members; }
        }

        protected override IntPtr ThresholdClass {
            // Unlike the invoker, this returns the declared class from _members rather than the
            // object's runtime class.
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        protected override global::System.Type ThresholdType {
            get { return _members.ManagedPeerType; }
        }

        /// <summary>
        /// Used when wrapping an existing Java object handle instead of creating a new one.
        /// </summary>
        protected TensorQuantizationParams (IntPtr javaReference, JniHandleOwnership transfer) : base (javaReference, transfer) {}
        public virtual unsafe float Scale {
            [Register ("getScale", "()F", "GetGetScaleHandler")]
            get {
                // The key combines the Java method name and its JNI signature, here no arguments
                // and a float result; the null argument pointer means nothing is passed.
                return _members.InstanceMethods.InvokeVirtualSingleMethod ("getScale.()F", this, null);
            }
        }

        public virtual unsafe int ZeroPoint {
            [Register ("getZeroPoint", "()I", "GetGetZeroPointHandler")]
            get {
                return _members.InstanceMethods.InvokeVirtualInt32Method ("getZeroPoint.()I", this, null);
            }
        }

    }

    [global::Android.Runtime.Register ("org/tensorflow/lite/Tensor", DoNotGenerateAcw=true)]
    internal class ITensorInvoker : global::Java.Lang.Object, ITensor
    {
        /// <summary>
        /// Refers to the Tensor interface class. java_class_ref reads it for Validate, while
        /// per-object method lookups use class_ref.
        /// </summary>
        static readonly JniPeerMembers _members = new XAPeerMembers ("org/tensorflow/lite/Tensor", typeof (ITensorInvoker));

        /// <summary>
        /// Global reference to the wrapped object's runtime class, set in the constructor and
        /// released in Dispose.
        /// </summary>
        IntPtr class_ref;
        static IntPtr java_class_ref {
            get { return _members.JniPeerType.PeerReference.Handle; }
        }

        public override global::Java.Interop.JniPeerMembers JniPeerMembers {
            get { return _members; }
        }

        protected override IntPtr ThresholdClass {
            get { return class_ref; }
        }

        protected override global::System.Type ThresholdType {
            get { return _members.ManagedPeerType; }
        }

        static Delegate cb_asReadOnlyBuffer;
#pragma warning disable 0169
        static Delegate GetAsReadOnlyBufferHandler ()
        {
            if (cb_asReadOnlyBuffer == null)
                cb_asReadOnlyBuffer = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_AsReadOnlyBuffer);
            return cb_asReadOnlyBuffer;
        }

        /// <summary>
        /// Called from Java when a managed ITensor implementation is used through Java. It wraps
        /// the incoming handle without taking ownership and returns a new local reference to the
        /// resulting buffer.
        /// </summary>
        static IntPtr n_AsReadOnlyBuffer (IntPtr jnienv, IntPtr native__this)
        {
            global::Xamarin.TensorFlow.Lite.ITensor __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.ITensor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            return JNIEnv.ToLocalJniHandle (__this.AsReadOnlyBuffer ());
        }
#pragma warning restore 0169

        IntPtr id_asReadOnlyBuffer;
        public unsafe Java.Nio.ByteBuffer AsReadOnlyBuffer ()
        {
            // The method ID is resolved on the object's runtime class on first use and cached in
            // this instance only, so each invoker does one lookup per method.
            if (id_asReadOnlyBuffer == IntPtr.Zero)
                id_asReadOnlyBuffer = JNIEnv.GetMethodID (class_ref, "asReadOnlyBuffer", "()Ljava/nio/ByteBuffer;");
            // TransferLocalRef gives the returned local reference to the managed wrapper, so the
            // caller does not delete it.
            return global::Java.Lang.Object.GetObject<Java.Nio.ByteBuffer> (JNIEnv.CallObjectMethod (Handle, id_asReadOnlyBuffer), JniHandleOwnership.TransferLocalRef)!;
        }

        static Delegate cb_dataType;
#pragma warning disable 0169
        static Delegate GetDataTypeHandler ()
        {
            if (cb_dataType == null)
                cb_dataType = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_DataType);
            return cb_dataType;
        }

        static IntPtr n_DataType (IntPtr jnienv, IntPtr native__this)
        {
            global::Xamarin.TensorFlow.Lite.ITensor __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.ITensor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            // DataType is a Java object, so the result goes back to Java as a local JNI handle
            // rather than a value.
            return JNIEnv.ToLocalJniHandle (__this.DataType ());
        }
#pragma warning restore 0169

        IntPtr id_dataType;
        public unsafe global::Xamarin.TensorFlow.Lite.DataType DataType ()
        {
            if (id_dataType == IntPtr.Zero)
                id_dataType = JNIEnv.GetMethodID (class_ref, "dataType", "()Lorg/tensorflow/lite/DataType;");
            // The returned object is wrapped as a managed DataType peer that takes over the local
            // reference.
            return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.DataType> (JNIEnv.CallObjectMethod (Handle, id_dataType), JniHandleOwnership.TransferLocalRef)!;
        }

        static Delegate cb_index;
#pragma warning disable 0169
        static Delegate GetIndexHandler ()
        {
            if (cb_index == null)
                cb_index = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_Index);
            return cb_index;
        }

        static int n_Index (IntPtr jnienv, IntPtr native__this)
        {
            global::Xamarin.TensorFlow.Lite.ITensor __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.ITensor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            // An int result crosses JNI as it is, with no reference to manage.
            return __this.Index ();
        }
#pragma warning restore 0169

        IntPtr id_index;
        public unsafe int Index ()
        {
            if (id_index == IntPtr.Zero)
                id_index = JNIEnv.GetMethodID (class_ref, "index", "()I");
            // CallIntMethod returns the Java int directly; no reference needs releasing.
            return JNIEnv.CallIntMethod (Handle, id_index);
        }

        static Delegate cb_name;
#pragma warning disable 0169
        static Delegate GetNameHandler ()
        {
            if (cb_name == null)
                cb_name = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_Name);
            return cb_name;
        }

        static IntPtr n_Name (IntPtr jnienv, IntPtr native__this)
        {
            global::Xamarin.TensorFlow.Lite.ITensor __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.ITensor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            // NewString builds a Java string from the managed result and returns its local
            // reference.
            return JNIEnv.NewString (__this.Name ());
        }
#pragma warning restore 0169

        IntPtr id_name;
        public unsafe string Name ()
        {
            if (id_name == IntPtr.Zero)
                id_name = JNIEnv.GetMethodID (class_ref, "name", "()Ljava/lang/String;");
            // GetString copies the Java string into a managed string and releases the local
            // reference it was given.
            return JNIEnv.GetString (JNIEnv.CallObjectMethod (Handle, id_name), JniHandleOwnership.TransferLocalRef);
        }

        static Delegate cb_numBytes;
#pragma warning disable 0169
        static Delegate GetNumBytesHandler ()
        {
            if (cb_numBytes == null)
                cb_numBytes = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_NumBytes);
            return cb_numBytes;
        }

        static int n_NumBytes (IntPtr jnienv, IntPtr native__this)
        {
            global::Xamarin.TensorFlow.Lite.ITensor __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.ITensor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            return __this.NumBytes ();
        }
#pragma warning restore 0169

        IntPtr id_numBytes;
        public unsafe int NumBytes ()
        {
            if (id_numBytes == IntPtr.Zero)
                id_numBytes = JNIEnv.GetMethodID (class_ref, "numBytes", "()I");
            // Same int pattern as Index; only the method name differs.
            return JNIEnv.CallIntMethod (Handle, id_numBytes);
        }

        static Delegate cb_numDimensions;
#pragma warning disable 0169
        static Delegate GetNumDimensionsHandler ()
        {
            if (cb_numDimensions == null)
                cb_numDimensions = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_NumDimensions);
            return cb_numDimensions;
        }

        static int n_NumDimensions (IntPtr jnienv, IntPtr native__this)
        {
            global::Xamarin.TensorFlow.Lite.ITensor __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.ITensor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            return __this.NumDimensions ();
        }
#pragma warning restore 0169

        IntPtr id_numDimensions;
        public unsafe int NumDimensions ()
        {
            if (id_numDimensions == IntPtr.Zero)
                id_numDimensions = JNIEnv.GetMethodID (class_ref, "numDimensions", "()I");
            // Same int pattern as Index and NumBytes.
            return JNIEnv.CallIntMethod (Handle, id_numDimensions);
        }

        static Delegate cb_numElements;
#pragma warning disable 0169
        static Delegate GetNumElementsHandler ()
        {
            if (cb_numElements == null)
                cb_numElements = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, int>) n_NumElements);
            return cb_numElements;
        }

        static int n_NumElements (IntPtr jnienv, IntPtr native__this)
        {
            global::Xamarin.TensorFlow.Lite.ITensor __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.ITensor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            return __this.NumElements ();
        }
#pragma warning restore 0169

        IntPtr id_numElements;
        public unsafe int NumElements ()
        {
            if (id_numElements == IntPtr.Zero)
                id_numElements = JNIEnv.GetMethodID (class_ref, "numElements", "()I");
            // Same int pattern as Index and NumBytes.
            return JNIEnv.CallIntMethod (Handle, id_numElements);
        }

        static Delegate cb_quantizationParams;
#pragma warning disable 0169
        static Delegate GetQuantizationParamsHandler ()
        {
            if (cb_quantizationParams == null)
                cb_quantizationParams = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_QuantizationParams);
            return cb_quantizationParams;
        }

        static IntPtr n_QuantizationParams (IntPtr jnienv, IntPtr native__this)
        {
            global::Xamarin.TensorFlow.Lite.ITensor __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.ITensor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            // The managed TensorQuantizationParams is returned to Java as a local reference to its
            // Java object.
            return JNIEnv.ToLocalJniHandle (__this.QuantizationParams ());
        }
#pragma warning restore 0169

        IntPtr id_quantizationParams;
        public unsafe TensorQuantizationParams QuantizationParams ()
        {
            if (id_quantizationParams == IntPtr.Zero)
                id_quantizationParams = JNIEnv.GetMethodID (class_ref, "quantizationParams", "()Lorg/tensorflow/lite/Tensor$QuantizationParams;");
            // The Java result is wrapped as a managed TensorQuantizationParams that takes over the
            // local reference.
            return global::Java.Lang.Object.GetObject<TensorQuantizationParams> (JNIEnv.CallObjectMethod (Handle, id_quantizationParams), JniHandleOwnership.TransferLocalRef)!;
        }

        static Delegate cb_shape;
#pragma warning disable 0169
        static Delegate GetShapeHandler ()
        {
            if (cb_shape == null)
                cb_shape = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_Shape);
            return cb_shape;
        }

        static IntPtr n_Shape (IntPtr jnienv, IntPtr native__this)
        {
            global::Xamarin.TensorFlow.Lite.ITensor __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.ITensor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            // NewArray copies the managed int[] into a new Java int array and returns its local
            // reference.
            return JNIEnv.NewArray (__this.Shape ());
        }
#pragma warning restore 0169

        IntPtr id_shape;
        public unsafe int[] Shape ()
        {
            if (id_shape == IntPtr.Zero)
                id_shape = JNIEnv.GetMethodID (class_ref, "shape", "()[I");
            // For example, a Java int[] of {1, 224, 224, 3} comes back as a managed int[] of
            // length 4 with the same values, and the local reference is released after the copy.
            return (int[]) JNIEnv.GetArray (JNIEnv.CallObjectMethod (Handle, id_shape), JniHandleOwnership.TransferLocalRef, typeof (int));
        }

        static Delegate cb_shapeSignature;
#pragma warning disable 0169
        static Delegate GetShapeSignatureHandler ()
        {
            if (cb_shapeSignature == null)
                cb_shapeSignature = JNINativeWrapper.CreateDelegate ((Func<IntPtr, IntPtr, IntPtr>) n_ShapeSignature);
            return cb_shapeSignature;
        }

        static IntPtr n_ShapeSignature (IntPtr jnienv, IntPtr native__this)
        {
            global::Xamarin.TensorFlow.Lite.ITensor __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.ITensor> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
            // Same array copy as n_Shape, applied to ShapeSignature's result.
            return JNIEnv.NewArray (__this.ShapeSignature ());
        }
#pragma warning restore 0169

        IntPtr id_shapeSignature;
        public unsafe int[] ShapeSignature ()
        {
            if (id_shapeSignature == IntPtr.Zero)
                id_shapeSignature = JNIEnv.GetMethodID (class_ref, "shapeSignature", "()[I");
            // Same copying as Shape, for the shapeSignature method.
            return (int[]) JNIEnv.GetArray (JNIEnv.CallObjectMethod (Handle, id_shapeSignature), JniHandleOwnership.TransferLocalRef, typeof (int));
        }

        /// <summary>
        /// Hides Java.Lang.Object.GetObject with a version typed to ITensor; ownership of the
        /// handle follows transfer.
        /// </summary>
        public static global::Xamarin.TensorFlow.Lite.ITensor GetObject (IntPtr handle, JniHandleOwnership transfer)
        {
            return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.ITensor> (handle, transfer)!;
        }

        /// <summary>
        /// Called from the constructor's base initializer, so a handle whose object does not
        /// implement Tensor is rejected with an InvalidCastException naming its actual class before
        /// the base object takes it.
        /// </summary>
        static IntPtr Validate (IntPtr handle)
        {
            if (!JNIEnv.IsInstanceOf (handle, java_class_ref))
                throw new InvalidCastException (string.Format ("Unable to convert instance of type '{0}' to type '{1}'.",
                        JNIEnv.GetClassNameFromInstance (handle), "org.tensorflow.lite.Tensor"));
            return handle;
        }

        protected override void Dispose (bool disposing)
        {
            // Frees the class reference before the base releases the object handle; zeroing it
            // keeps a second Dispose from deleting it again.
            if (this.class_ref != IntPtr.Zero)
                JNIEnv.DeleteGlobalRef (this.class_ref);
            this.class_ref = IntPtr.Zero;
            base.Dispose (disposing);
        }

        public ITensorInvoker (IntPtr handle, JniHandleOwnership transfer) : base (Validate (handle), transfer)
        {
            // GetObjectClass returns a local reference that is valid only in the current JNI
            // frame, so a global copy is kept and the local one is deleted.
            IntPtr local_ref = JNIEnv.GetObjectClass (Handle);
            class_ref = JNIEnv.NewGlobalRef (local_ref);
            JNIEnv.DeleteLocalRef (local_ref);
        }
    }
}

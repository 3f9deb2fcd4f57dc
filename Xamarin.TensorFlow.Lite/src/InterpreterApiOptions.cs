/*
 * Exposes the Java options object for the TensorFlow Lite interpreter API to .NET. Each property
 * or method marshals its arguments into JNI values and invokes the matching Java method through
 * the shared _members table, using the name-and-signature string in its __id constant, then wraps
 * the returned Java reference as a managed object. Calls also run the other way: each Register
 * attribute names a Get...Handler method, which lazily builds and caches a delegate to an n_
 * callback, so Java code calling that method on a managed subclass reaches the C# override.
 * Setters return an options object from Java, which allows chained calls, and getters query Java
 * state on every access instead of caching it.
 */
using System;
using Android.Runtime;
using Java.Interop;

namespace Xamarin.TensorFlow.Lite;

[global::Android.Runtime.Register("org/tensorflow/lite/InterpreterApi$Options", DoNotGenerateAcw=true)]
public partial class InterpreterApiOptions : global::Java.Lang.Object {

    /// <summary>
    /// Per-class JNI lookup table for the Java class named in the Register attribute. Both
    /// constructors and every getter and setter below resolve their Java member through it, so it
    /// must be initialized before any of them runs.
    /// </summary>
    static readonly global::Java.Interop.JniPeerMembers _members = new global::Android.Runtime.XAPeerMembers ("org/tensorflow/lite/InterpreterApi$Options", typeof (InterpreterApiOptions));

    /// <summary>
    /// JNI handle of the Java class itself, not of an instance. The new modifier hides the
    /// inherited member of the same name, so code in this assembly that refers to class_ref on this
    /// type gets this class rather than java.lang.Object.
    /// </summary>
    internal static new nint class_ref {
        get {
            return _members.JniPeerType.PeerReference.Handle;
        }
    }


    /// <summary>
    /// Returning the per-class table makes the base-class invocation helpers look up members on
    /// this Java class instead of on java.lang.Object.
    /// </summary>
    public override global::Java.Interop.JniPeerMembers JniPeerMembers {
        get {
            return _members;
        }
    }

    /// <summary>
    /// ThresholdClass and ThresholdType report this binding's Java class and managed type to the
    /// Java.Lang.Object base. The base uses them when it has to tell this type apart from a managed
    /// subclass.
    /// </summary>
    protected override nint ThresholdClass {
        get { return _members.JniPeerType.PeerReference.Handle; }
    }

    protected override global::System.Type ThresholdType {
        get { return _members.ManagedPeerType; }
    }

    /// <summary>
    /// Wraps a Java reference that already exists. transfer tells the base whether the wrapper
    /// takes ownership of javaReference (TransferLocalRef) or leaves it with the caller
    /// (DoNotTransfer). The caller must therefore pass the ownership that matches how it obtained
    /// the reference.
    /// </summary>
    protected InterpreterApiOptions (nint javaReference, global::Android.Runtime.JniHandleOwnership transfer) : base (javaReference, transfer)
	{
	}

    /// <summary>
    /// Creates a new Java options object through the no-argument Java constructor and binds it to
    /// this wrapper.
    /// </summary>
    [global::Android.Runtime.Register (".ctor", "()V", "")]
    public unsafe InterpreterApiOptions () : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
    {
        // A nonzero Handle here means a Java instance is already bound to this wrapper. Creating a
        // second Java object is skipped in that case, so the wrapper never replaces the reference
        // it already holds.
        if (Handle != IntPtr.Zero)
            return;


        // GetType() is passed instead of typeof(InterpreterApiOptions), so a managed subclass is
        // created with its own Java peer type. SetHandle then takes ownership of the returned
        // local reference before FinishCreateInstance completes construction using the same
        // signature.
        var self = _members.InstanceMethods.StartCreateInstance ("()V", GetType (), null);
        SetHandle (self.Handle, JniHandleOwnership.TransferLocalRef);
        _members.InstanceMethods.FinishCreateInstance ("()V", this, null);
    }

    /// <summary>
    /// Copy constructor: it builds a new Java options object from other through the Java
    /// constructor that takes an InterpreterApi$Options.
    /// </summary>
    [global::Android.Runtime.Register (".ctor", "(Lorg/tensorflow/lite/InterpreterApi$Options;)V", "")]
    public unsafe InterpreterApiOptions (global::Xamarin.TensorFlow.Lite.InterpreterApiOptions? other) : base (IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
    {
        // The already-bound check works the same way as in the no-argument constructor.
        if (Handle != IntPtr.Zero)
            return;

        try {
            global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
            // A null other is passed to Java as a null JNI reference (IntPtr.Zero). Whatever the
            // Java constructor does with null then applies.
            __args [0] = new global::Java.Interop.JniArgumentValue ((other == null) ? IntPtr.Zero : ((global::Java.Lang.Object) other).Handle);
            var self = _members.InstanceMethods.StartCreateInstance ("(Lorg/tensorflow/lite/InterpreterApi$Options;)V", GetType (), __args);
            SetHandle (self.Handle, JniHandleOwnership.TransferLocalRef);
            _members.InstanceMethods.FinishCreateInstance ("(Lorg/tensorflow/lite/InterpreterApi$Options;)V", this, __args);
        } finally {
            // KeepAlive keeps other reachable until the Java call has returned. Without it, the GC
            // could finalize other and release the handle that __args still points to.
            global::System.GC.KeepAlive (other);
        }
    }

    /// <summary>
    /// Cached marshalling delegate for the getAccelerationConfig callback. It stays null until
    /// GetGetAccelerationConfigHandler first runs.
    /// </summary>
    static Delegate? cb_getAccelerationConfig;
#pragma warning disable 0169
    /// <summary>
    /// This method is named in the Register attribute on AccelerationConfig and is used when native
    /// methods are registered for a managed subclass. It builds the delegate once and returns the
    /// same instance on later calls.
    /// </summary>
    static Delegate GetGetAccelerationConfigHandler ()
    {
        if (cb_getAccelerationConfig is null)
            cb_getAccelerationConfig = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetAccelerationConfig);
        return cb_getAccelerationConfig;
    }

    /// <summary>
    /// Entry point Java uses when getAccelerationConfig is called on a managed subclass. It finds
    /// the managed peer of native__this with DoNotTransfer because Java still owns that reference.
    /// It then reads the virtual property so any override runs, and returns the result to Java as a
    /// new local reference.
    /// </summary>
    static IntPtr n_GetAccelerationConfig (IntPtr jnienv, IntPtr native__this)
    {
        global::Xamarin.TensorFlow.Lite.InterpreterApiOptions __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
        return JNIEnv.ToLocalJniHandle (__this.AccelerationConfig);
    }
#pragma warning restore 0169

#pragma warning disable 0169
	/// <summary>
	/// The property is virtual, so a subclass can override it, and Java callers reach that override
	/// through n_GetAccelerationConfig.
	/// </summary>
	public virtual unsafe global::Xamarin.TensorFlow.Lite.Acceleration.IValidatedAccelerationConfig? AccelerationConfig {
		[global::Android.Runtime.Register ("getAccelerationConfig", "()Lorg/tensorflow/lite/acceleration/ValidatedAccelerationConfig;", "GetGetAccelerationConfigHandler")]
		get {
			const string __id = "getAccelerationConfig.()Lorg/tensorflow/lite/acceleration/ValidatedAccelerationConfig;";
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
			// TransferLocalRef hands the call's local reference to the wrapper. A Java null comes
			// back as a null managed value, which is why the return type is nullable.
			return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.Acceleration.IValidatedAccelerationConfig> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}
	}
#pragma warning restore 0169

	/// <summary>
	/// Cached delegate for the getDelegateFactories callback, created on first use by the handler
	/// below.
	/// </summary>
	static Delegate? cb_getDelegateFactories;
#pragma warning disable 0169
	static Delegate GetGetDelegateFactoriesHandler ()
	{
		if (cb_getDelegateFactories is null)
			cb_getDelegateFactories = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetDelegateFactories);
		return cb_getDelegateFactories;
	}

	/// <summary>
	/// Callback for getDelegateFactories on a managed subclass. The managed list from the property
	/// is converted into a Java list reference before it is returned to Java.
	/// </summary>
	static IntPtr n_GetDelegateFactories (IntPtr jnienv, IntPtr native__this)
	{
		global::Xamarin.TensorFlow.Lite.InterpreterApiOptions __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		return global::Android.Runtime.JavaList<global::Xamarin.TensorFlow.Lite.IDelegateFactory>.ToLocalJniHandle (__this.DelegateFactories);
	}
#pragma warning restore 0169

#pragma warning disable 0169
	/// <summary>
	/// Wraps the Java List returned by getDelegateFactories in a managed IList. FromJniHandle takes
	/// over the local reference.
	/// </summary>
	public virtual unsafe global::System.Collections.Generic.IList<global::Xamarin.TensorFlow.Lite.IDelegateFactory> DelegateFactories {
		[global::Android.Runtime.Register ("getDelegateFactories", "()Ljava/util/List;", "GetGetDelegateFactoriesHandler")]
		get {
			const string __id = "getDelegateFactories.()Ljava/util/List;";
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
			return global::Android.Runtime.JavaList<global::Xamarin.TensorFlow.Lite.IDelegateFactory>.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}
	}
#pragma warning restore 0169

	/// <summary>
	/// Cached delegate for the getDelegates callback, created on first use.
	/// </summary>
	static Delegate? cb_getDelegates;
#pragma warning disable 0169
	static Delegate GetGetDelegatesHandler ()
	{
		if (cb_getDelegates is null)
			cb_getDelegates = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetDelegates);
		return cb_getDelegates;
	}

	/// <summary>
	/// This callback works the same way as n_GetDelegateFactories, but for the list of IDelegate
	/// objects.
	/// </summary>
	static IntPtr n_GetDelegates (IntPtr jnienv, IntPtr native__this)
	{
		global::Xamarin.TensorFlow.Lite.InterpreterApiOptions __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		return global::Android.Runtime.JavaList<global::Xamarin.TensorFlow.Lite.IDelegate>.ToLocalJniHandle (__this.Delegates);
	}
#pragma warning restore 0169

#pragma warning disable 0169
	/// <summary>
	/// Wraps the Java List from getDelegates. Its marshalling matches DelegateFactories, with
	/// IDelegate as the element type.
	/// </summary>
	public virtual unsafe global::System.Collections.Generic.IList<global::Xamarin.TensorFlow.Lite.IDelegate> Delegates {
		[global::Android.Runtime.Register ("getDelegates", "()Ljava/util/List;", "GetGetDelegatesHandler")]
		get {
			const string __id = "getDelegates.()Ljava/util/List;";
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
			return global::Android.Runtime.JavaList<global::Xamarin.TensorFlow.Lite.IDelegate>.FromJniHandle (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		}
	}
#pragma warning restore 0169

	/// <summary>
	/// Cached delegate for the isCancellable callback.
	/// </summary>
	static Delegate? cb_isCancellable;
#pragma warning disable 0169
	static Delegate GetIsCancellableHandler ()
	{
		if (cb_isCancellable is null)
			cb_isCancellable = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_IsCancellable);
		return cb_isCancellable;
	}

	/// <summary>
	/// Booleans cross JNI by value, so, unlike the object callbacks, the return needs no conversion
	/// to a JNI handle.
	/// </summary>
	static bool n_IsCancellable (IntPtr jnienv, IntPtr native__this)
	{
		global::Xamarin.TensorFlow.Lite.InterpreterApiOptions __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		return __this.IsCancellable;
	}
#pragma warning restore 0169

#pragma warning disable 0169
	public virtual unsafe bool IsCancellable {
		[global::Android.Runtime.Register ("isCancellable", "()Z", "GetIsCancellableHandler")]
		get {
			const string __id = "isCancellable.()Z";
			// InvokeVirtualBooleanMethod returns the Java boolean directly. No reference is
			// created, so there is no ownership to transfer.
			var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
			return __rm;
		}
	}
#pragma warning restore 0169

	/// <summary>
	/// Cached delegate for the getNumThreads callback.
	/// </summary>
	static Delegate? cb_getNumThreads;
#pragma warning disable 0169
	static Delegate GetGetNumThreadsHandler ()
	{
		if (cb_getNumThreads is null)
			cb_getNumThreads = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_I) n_GetNumThreads);
		return cb_getNumThreads;
	}

	/// <summary>
	/// Returns the int from the managed property unchanged to Java.
	/// </summary>
	static int n_GetNumThreads (IntPtr jnienv, IntPtr native__this)
	{
		global::Xamarin.TensorFlow.Lite.InterpreterApiOptions __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		return __this.NumThreads;
	}
#pragma warning restore 0169

#pragma warning disable 0169
	/// <summary>
	/// The value from getNumThreads is passed through as is. This wrapper applies no range check or
	/// default.
	/// </summary>
	public virtual unsafe int NumThreads {
		[global::Android.Runtime.Register ("getNumThreads", "()I", "GetGetNumThreadsHandler")]
		get {
			const string __id = "getNumThreads.()I";
			var __rm = _members.InstanceMethods.InvokeVirtualInt32Method (__id, this, null);
			return __rm;
		}
	}
#pragma warning restore 0169

	/// <summary>
	/// Cached delegate for the getRuntime callback.
	/// </summary>
	static Delegate? cb_getRuntime;
#pragma warning disable 0169
	static Delegate GetGetRuntimeHandler ()
	{
		if (cb_getRuntime is null)
			cb_getRuntime = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_L) n_GetRuntime);
		return cb_getRuntime;
	}

	/// <summary>
	/// Callback for getRuntime on a managed subclass. The enum wrapper's Java handle is returned as
	/// a new local reference.
	/// </summary>
	static IntPtr n_GetRuntime (IntPtr jnienv, IntPtr native__this)
	{
		global::Xamarin.TensorFlow.Lite.InterpreterApiOptions __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		return JNIEnv.ToLocalJniHandle (__this.Runtime);
	}
#pragma warning restore 0169

#pragma warning disable 0169
	/// <summary>
	/// Returns the Java enum constant currently set. It is wrapped as the nested TfLiteRuntime
	/// type, whose constants are defined in InterpreterApiOptionsTfLiteRuntime.cs.
	/// </summary>
	public virtual unsafe global::Xamarin.TensorFlow.Lite.InterpreterApiOptions.TfLiteRuntime Runtime {
		[global::Android.Runtime.Register ("getRuntime", "()Lorg/tensorflow/lite/InterpreterApi$Options$TfLiteRuntime;", "GetGetRuntimeHandler")]
		get {
			const string __id = "getRuntime.()Lorg/tensorflow/lite/InterpreterApi$Options$TfLiteRuntime;";
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, null);
			// The ! only silences the nullable warning and performs no runtime check on the
			// returned value.
			return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions.TfLiteRuntime> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
		}
	}
#pragma warning restore 0169

	/// <summary>
	/// Cached delegate for the getUseNNAPI callback.
	/// </summary>
	static Delegate? cb_getUseNNAPI;
#pragma warning disable 0169
	static Delegate GetGetUseNNAPIHandler ()
	{
		if (cb_getUseNNAPI is null)
			cb_getUseNNAPI = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_GetUseNNAPI);
		return cb_getUseNNAPI;
	}

	static bool n_GetUseNNAPI (IntPtr jnienv, IntPtr native__this)
	{
		global::Xamarin.TensorFlow.Lite.InterpreterApiOptions __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		return __this.UseNNAPI;
	}
#pragma warning restore 0169

#pragma warning disable 0169
	/// <summary>
	/// The value is read back with the same by-value boolean call as IsCancellable.
	/// </summary>
	public virtual unsafe bool UseNNAPI {
		[global::Android.Runtime.Register ("getUseNNAPI", "()Z", "GetGetUseNNAPIHandler")]
		get {
			const string __id = "getUseNNAPI.()Z";
			var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
			return __rm;
		}
	}
#pragma warning restore 0169

	/// <summary>
	/// Cached delegate for the getUseXNNPACK callback.
	/// </summary>
	static Delegate? cb_getUseXNNPACK;
#pragma warning disable 0169
	static Delegate GetGetUseXNNPACKHandler ()
	{
		if (cb_getUseXNNPACK is null)
			cb_getUseXNNPACK = JNINativeWrapper.CreateDelegate ((_JniMarshal_PP_Z) n_GetUseXNNPACK);
		return cb_getUseXNNPACK;
	}

	static bool n_GetUseXNNPACK (IntPtr jnienv, IntPtr native__this)
	{
		global::Xamarin.TensorFlow.Lite.InterpreterApiOptions __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		return __this.UseXNNPACK;
	}
#pragma warning restore 0169

#pragma warning disable 0169
	/// <summary>
	/// The value is read back with the same by-value boolean call as IsCancellable and UseNNAPI.
	/// </summary>
	public virtual unsafe bool UseXNNPACK {
		[global::Android.Runtime.Register ("getUseXNNPACK", "()Z", "GetGetUseXNNPACKHandler")]
		get {
			const string __id = "getUseXNNPACK.()Z";
			var __rm = _members.InstanceMethods.InvokeVirtualBooleanMethod (__id, this, null);
			return __rm;
		}
	}
#pragma warning restore 0169

	/// <summary>
	/// Cached delegate for the addDelegate callback. Its delegate type takes one object argument
	/// and returns an object.
	/// </summary>
	static Delegate? cb_addDelegate_Lorg_tensorflow_lite_Delegate_;
#pragma warning disable 0169
	static Delegate GetAddDelegate_Lorg_tensorflow_lite_Delegate_Handler ()
	{
		if (cb_addDelegate_Lorg_tensorflow_lite_Delegate_ is null)
			cb_addDelegate_Lorg_tensorflow_lite_Delegate_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_AddDelegate_Lorg_tensorflow_lite_Delegate_);
		return cb_addDelegate_Lorg_tensorflow_lite_Delegate_;
	}

	/// <summary>
	/// Java-to-managed path for addDelegate. The receiver and the argument are both looked up with
	/// DoNotTransfer because Java keeps ownership of its references. The options object returned by
	/// the managed method goes back to Java as a new local reference.
	/// </summary>
	static IntPtr n_AddDelegate_Lorg_tensorflow_lite_Delegate_ (IntPtr jnienv, IntPtr native__this, IntPtr native__delegate)
	{
		global::Xamarin.TensorFlow.Lite.InterpreterApiOptions __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		// This lookup yields null when Java passes a null delegate, and that null is forwarded to
		// AddDelegate.
		global::Xamarin.TensorFlow.Lite.IDelegate? @delegate = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.IDelegate> (native__delegate, JniHandleOwnership.DoNotTransfer);
		return JNIEnv.ToLocalJniHandle (__this.AddDelegate (@delegate));
	}
#pragma warning restore 0169

#pragma warning disable 0169
	/// <summary>
	/// Passes the delegate's Java handle to addDelegate and wraps whatever options object Java
	/// returns, so calls can be chained. The return is typed nullable.
	/// </summary>
	[global::Android.Runtime.Register ("addDelegate", "(Lorg/tensorflow/lite/Delegate;)Lorg/tensorflow/lite/InterpreterApi$Options;", "GetAddDelegate_Lorg_tensorflow_lite_Delegate_Handler")]
	public unsafe virtual global::Xamarin.TensorFlow.Lite.InterpreterApiOptions? AddDelegate (global::Xamarin.TensorFlow.Lite.IDelegate? @delegate)
	{
		const string __id = "addDelegate.(Lorg/tensorflow/lite/Delegate;)Lorg/tensorflow/lite/InterpreterApi$Options;";
		try {
			global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
			// The cast is needed because IDelegate is an interface and Handle lives on
			// Java.Lang.Object. An implementation not derived from Java.Lang.Object would make
			// this cast throw InvalidCastException.
			__args [0] = new global::Java.Interop.JniArgumentValue ((@delegate == null) ? IntPtr.Zero : ((global::Java.Lang.Object) @delegate).Handle);
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
			return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		} finally {
			// Keeps @delegate reachable until addDelegate returns, for the same reason as in the
			// copy constructor.
			global::System.GC.KeepAlive (@delegate);
		}
	}
#pragma warning restore 0169

	/// <summary>
	/// Cached delegate for the addDelegateFactory callback.
	/// </summary>
	static Delegate? cb_addDelegateFactory_Lorg_tensorflow_lite_DelegateFactory_;
#pragma warning disable 0169
	static Delegate GetAddDelegateFactory_Lorg_tensorflow_lite_DelegateFactory_Handler ()
	{
		if (cb_addDelegateFactory_Lorg_tensorflow_lite_DelegateFactory_ is null)
			cb_addDelegateFactory_Lorg_tensorflow_lite_DelegateFactory_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_AddDelegateFactory_Lorg_tensorflow_lite_DelegateFactory_);
		return cb_addDelegateFactory_Lorg_tensorflow_lite_DelegateFactory_;
	}

	/// <summary>
	/// This callback has the same shape as n_AddDelegate_Lorg_tensorflow_lite_Delegate_, with an
	/// IDelegateFactory argument.
	/// </summary>
	static IntPtr n_AddDelegateFactory_Lorg_tensorflow_lite_DelegateFactory_ (IntPtr jnienv, IntPtr native__this, IntPtr native_delegateFactory)
	{
		global::Xamarin.TensorFlow.Lite.InterpreterApiOptions __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		global::Xamarin.TensorFlow.Lite.IDelegateFactory? delegateFactory = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.IDelegateFactory> (native_delegateFactory, JniHandleOwnership.DoNotTransfer);
		return JNIEnv.ToLocalJniHandle (__this.AddDelegateFactory (delegateFactory));
	}
#pragma warning restore 0169

#pragma warning disable 0169
	/// <summary>
	/// Marshals like AddDelegate: it passes the factory's handle (or a null reference), wraps the
	/// returned options object, and keeps the argument alive until the call ends.
	/// </summary>
	[global::Android.Runtime.Register ("addDelegateFactory", "(Lorg/tensorflow/lite/DelegateFactory;)Lorg/tensorflow/lite/InterpreterApi$Options;", "GetAddDelegateFactory_Lorg_tensorflow_lite_DelegateFactory_Handler")]
	public unsafe virtual global::Xamarin.TensorFlow.Lite.InterpreterApiOptions? AddDelegateFactory (global::Xamarin.TensorFlow.Lite.IDelegateFactory? delegateFactory)
	{
		const string __id = "addDelegateFactory.(Lorg/tensorflow/lite/DelegateFactory;)Lorg/tensorflow/lite/InterpreterApi$Options;";
		try {
			global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
			__args [0] = new global::Java.Interop.JniArgumentValue ((delegateFactory == null) ? IntPtr.Zero : ((global::Java.Lang.Object) delegateFactory).Handle);
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
			return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		} finally {
			global::System.GC.KeepAlive (delegateFactory);
		}
	}
#pragma warning restore 0169

	/// <summary>
	/// Cached delegate for the setAccelerationConfig callback.
	/// </summary>
	static Delegate? cb_setAccelerationConfig_Lorg_tensorflow_lite_acceleration_ValidatedAccelerationConfig_;
#pragma warning disable 0169
	static Delegate GetSetAccelerationConfig_Lorg_tensorflow_lite_acceleration_ValidatedAccelerationConfig_Handler ()
	{
		if (cb_setAccelerationConfig_Lorg_tensorflow_lite_acceleration_ValidatedAccelerationConfig_ is null)
			cb_setAccelerationConfig_Lorg_tensorflow_lite_acceleration_ValidatedAccelerationConfig_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_SetAccelerationConfig_Lorg_tensorflow_lite_acceleration_ValidatedAccelerationConfig_);
		return cb_setAccelerationConfig_Lorg_tensorflow_lite_acceleration_ValidatedAccelerationConfig_;
	}

	/// <summary>
	/// Java-to-managed path for setAccelerationConfig. The config argument is looked up without
	/// taking ownership, and it may be null.
	/// </summary>
	static IntPtr n_SetAccelerationConfig_Lorg_tensorflow_lite_acceleration_ValidatedAccelerationConfig_ (IntPtr jnienv, IntPtr native__this, IntPtr native_config)
	{
		global::Xamarin.TensorFlow.Lite.InterpreterApiOptions __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		global::Xamarin.TensorFlow.Lite.Acceleration.IValidatedAccelerationConfig? config = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.Acceleration.IValidatedAccelerationConfig> (native_config, JniHandleOwnership.DoNotTransfer);
		return JNIEnv.ToLocalJniHandle (__this.SetAccelerationConfig (config));
	}
#pragma warning restore 0169

#pragma warning disable 0169
	/// <summary>
	/// Marshals like AddDelegate, for an IValidatedAccelerationConfig. Passing null sends a null
	/// reference to Java.
	/// </summary>
	[global::Android.Runtime.Register ("setAccelerationConfig", "(Lorg/tensorflow/lite/acceleration/ValidatedAccelerationConfig;)Lorg/tensorflow/lite/InterpreterApi$Options;", "GetSetAccelerationConfig_Lorg_tensorflow_lite_acceleration_ValidatedAccelerationConfig_Handler")]
	public unsafe virtual global::Xamarin.TensorFlow.Lite.InterpreterApiOptions? SetAccelerationConfig (global::Xamarin.TensorFlow.Lite.Acceleration.IValidatedAccelerationConfig? config)
	{
		const string __id = "setAccelerationConfig.(Lorg/tensorflow/lite/acceleration/ValidatedAccelerationConfig;)Lorg/tensorflow/lite/InterpreterApi$Options;";
		try {
			global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
			__args [0] = new global::Java.Interop.JniArgumentValue ((config == null) ? IntPtr.Zero : ((global::Java.Lang.Object) config).Handle);
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
			return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		} finally {
			global::System.GC.KeepAlive (config);
		}
	}
#pragma warning restore 0169

	/// <summary>
	/// Cached delegate for the setCancellable callback. Its delegate type takes a boolean and
	/// returns an object.
	/// </summary>
	static Delegate? cb_setCancellable_Z;
#pragma warning disable 0169
	static Delegate GetSetCancellable_ZHandler ()
	{
		if (cb_setCancellable_Z is null)
			cb_setCancellable_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_L) n_SetCancellable_Z);
		return cb_setCancellable_Z;
	}

	/// <summary>
	/// The boolean arrives by value, so only the receiver has to be looked up.
	/// </summary>
	static IntPtr n_SetCancellable_Z (IntPtr jnienv, IntPtr native__this, bool allow)
	{
		global::Xamarin.TensorFlow.Lite.InterpreterApiOptions __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		return JNIEnv.ToLocalJniHandle (__this.SetCancellable (allow));
	}
#pragma warning restore 0169

#pragma warning disable 0169
	/// <summary>
	/// Sets the cancellable flag on the Java options object and returns the options object Java
	/// gives back.
	/// </summary>
	[global::Android.Runtime.Register ("setCancellable", "(Z)Lorg/tensorflow/lite/InterpreterApi$Options;", "GetSetCancellable_ZHandler")]
	public unsafe virtual global::Xamarin.TensorFlow.Lite.InterpreterApiOptions SetCancellable (bool allow)
	{
		const string __id = "setCancellable.(Z)Lorg/tensorflow/lite/InterpreterApi$Options;";
		global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
		// A primitive argument goes into the JNI slot by value. That leaves no handle to keep
		// alive, which is why this method has no try/finally.
		__args [0] = new global::Java.Interop.JniArgumentValue (allow);
		var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
		// Unlike the object-argument setters, the result is declared non-nullable through !.
		return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
	}
#pragma warning restore 0169

	/// <summary>
	/// Cached delegate for the setNumThreads callback.
	/// </summary>
	static Delegate? cb_setNumThreads_I;
#pragma warning disable 0169
	static Delegate GetSetNumThreads_IHandler ()
	{
		if (cb_setNumThreads_I is null)
			cb_setNumThreads_I = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPI_L) n_SetNumThreads_I);
		return cb_setNumThreads_I;
	}

	/// <summary>
	/// The int arrives by value and is passed straight to the managed SetNumThreads.
	/// </summary>
	static IntPtr n_SetNumThreads_I (IntPtr jnienv, IntPtr native__this, int numThreads)
	{
		global::Xamarin.TensorFlow.Lite.InterpreterApiOptions __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		return JNIEnv.ToLocalJniHandle (__this.SetNumThreads (numThreads));
	}
#pragma warning restore 0169

#pragma warning disable 0169
	/// <summary>
	/// Sets the thread count on the Java options object and returns the resulting options object
	/// for chaining.
	/// </summary>
	[global::Android.Runtime.Register ("setNumThreads", "(I)Lorg/tensorflow/lite/InterpreterApi$Options;", "GetSetNumThreads_IHandler")]
	public unsafe virtual global::Xamarin.TensorFlow.Lite.InterpreterApiOptions SetNumThreads (int numThreads)
	{
		const string __id = "setNumThreads.(I)Lorg/tensorflow/lite/InterpreterApi$Options;";
		global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
		// This wrapper does not validate numThreads. Zero or negative values are forwarded to Java
		// as is.
		__args [0] = new global::Java.Interop.JniArgumentValue (numThreads);
		var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
		return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
	}
#pragma warning restore 0169

	/// <summary>
	/// Cached delegate for the setRuntime callback.
	/// </summary>
	static Delegate? cb_setRuntime_Lorg_tensorflow_lite_InterpreterApi_Options_TfLiteRuntime_;
#pragma warning disable 0169
	static Delegate GetSetRuntime_Lorg_tensorflow_lite_InterpreterApi_Options_TfLiteRuntime_Handler ()
	{
		if (cb_setRuntime_Lorg_tensorflow_lite_InterpreterApi_Options_TfLiteRuntime_ is null)
			cb_setRuntime_Lorg_tensorflow_lite_InterpreterApi_Options_TfLiteRuntime_ = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPL_L) n_SetRuntime_Lorg_tensorflow_lite_InterpreterApi_Options_TfLiteRuntime_);
		return cb_setRuntime_Lorg_tensorflow_lite_InterpreterApi_Options_TfLiteRuntime_;
	}

	/// <summary>
	/// Java-to-managed path for setRuntime. The Java enum constant is resolved to its TfLiteRuntime
	/// wrapper without taking ownership.
	/// </summary>
	static IntPtr n_SetRuntime_Lorg_tensorflow_lite_InterpreterApi_Options_TfLiteRuntime_ (IntPtr jnienv, IntPtr native__this, IntPtr native_runtime)
	{
		global::Xamarin.TensorFlow.Lite.InterpreterApiOptions __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		global::Xamarin.TensorFlow.Lite.InterpreterApiOptions.TfLiteRuntime? runtime = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions.TfLiteRuntime> (native_runtime, JniHandleOwnership.DoNotTransfer);
		return JNIEnv.ToLocalJniHandle (__this.SetRuntime (runtime));
	}
#pragma warning restore 0169

#pragma warning disable 0169
	/// <summary>
	/// Takes one of the TfLiteRuntime constants, for example TfLiteRuntime.FromSystemOnly, and
	/// passes its Java handle to setRuntime.
	/// </summary>
	[global::Android.Runtime.Register ("setRuntime", "(Lorg/tensorflow/lite/InterpreterApi$Options$TfLiteRuntime;)Lorg/tensorflow/lite/InterpreterApi$Options;", "GetSetRuntime_Lorg_tensorflow_lite_InterpreterApi_Options_TfLiteRuntime_Handler")]
	public unsafe virtual global::Xamarin.TensorFlow.Lite.InterpreterApiOptions? SetRuntime (global::Xamarin.TensorFlow.Lite.InterpreterApiOptions.TfLiteRuntime? runtime)
	{
		const string __id = "setRuntime.(Lorg/tensorflow/lite/InterpreterApi$Options$TfLiteRuntime;)Lorg/tensorflow/lite/InterpreterApi$Options;";
		try {
			global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
			// A null runtime is sent as a null JNI reference, as in the other object-argument
			// setters.
			__args [0] = new global::Java.Interop.JniArgumentValue ((runtime == null) ? IntPtr.Zero : ((global::Java.Lang.Object) runtime).Handle);
			var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
			return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (__rm.Handle, JniHandleOwnership.TransferLocalRef);
		} finally {
			global::System.GC.KeepAlive (runtime);
		}
	}
#pragma warning restore 0169

	/// <summary>
	/// Cached delegate for the setUseNNAPI callback.
	/// </summary>
	static Delegate? cb_setUseNNAPI_Z;
#pragma warning disable 0169
	static Delegate GetSetUseNNAPI_ZHandler ()
	{
		if (cb_setUseNNAPI_Z is null)
			cb_setUseNNAPI_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_L) n_SetUseNNAPI_Z);
		return cb_setUseNNAPI_Z;
	}

	static IntPtr n_SetUseNNAPI_Z (IntPtr jnienv, IntPtr native__this, bool useNNAPI)
	{
		global::Xamarin.TensorFlow.Lite.InterpreterApiOptions __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		return JNIEnv.ToLocalJniHandle (__this.SetUseNNAPI (useNNAPI));
	}
#pragma warning restore 0169

#pragma warning disable 0169
	/// <summary>
	/// Sets the NNAPI flag; it uses the same by-value marshalling and non-null return as
	/// SetCancellable.
	/// </summary>
	[global::Android.Runtime.Register ("setUseNNAPI", "(Z)Lorg/tensorflow/lite/InterpreterApi$Options;", "GetSetUseNNAPI_ZHandler")]
	public unsafe virtual global::Xamarin.TensorFlow.Lite.InterpreterApiOptions SetUseNNAPI (bool useNNAPI)
	{
		const string __id = "setUseNNAPI.(Z)Lorg/tensorflow/lite/InterpreterApi$Options;";
		global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
		__args [0] = new global::Java.Interop.JniArgumentValue (useNNAPI);
		var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
		return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
	}
#pragma warning restore 0169

	/// <summary>
	/// Cached delegate for the setUseXNNPACK callback.
	/// </summary>
	static Delegate? cb_setUseXNNPACK_Z;
#pragma warning disable 0169
	static Delegate GetSetUseXNNPACK_ZHandler ()
	{
		if (cb_setUseXNNPACK_Z is null)
			cb_setUseXNNPACK_Z = JNINativeWrapper.CreateDelegate ((_JniMarshal_PPZ_L) n_SetUseXNNPACK_Z);
		return cb_setUseXNNPACK_Z;
	}

	static IntPtr n_SetUseXNNPACK_Z (IntPtr jnienv, IntPtr native__this, bool useXNNPACK)
	{
		global::Xamarin.TensorFlow.Lite.InterpreterApiOptions __this = global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (jnienv, native__this, JniHandleOwnership.DoNotTransfer)!;
		return JNIEnv.ToLocalJniHandle (__this.SetUseXNNPACK (useXNNPACK));
	}
#pragma warning restore 0169

#pragma warning disable 0169
	/// <summary>
	/// Sets the XNNPACK flag; it uses the same by-value marshalling and non-null return as
	/// SetCancellable and SetUseNNAPI.
	/// </summary>
	[global::Android.Runtime.Register ("setUseXNNPACK", "(Z)Lorg/tensorflow/lite/InterpreterApi$Options;", "GetSetUseXNNPACK_ZHandler")]
	public unsafe virtual global::Xamarin.TensorFlow.Lite.InterpreterApiOptions SetUseXNNPACK (bool useXNNPACK)
	{
		const string __id = "setUseXNNPACK.(Z)Lorg/tensorflow/lite/InterpreterApi$Options;";
		global::Java.Interop.JniArgumentValue* __args = stackalloc global::Java.Interop.JniArgumentValue [1];
		__args [0] = new global::Java.Interop.JniArgumentValue (useXNNPACK);
		var __rm = _members.InstanceMethods.InvokeVirtualObjectMethod (__id, this, __args);
		return global::Java.Lang.Object.GetObject<global::Xamarin.TensorFlow.Lite.InterpreterApiOptions> (__rm.Handle, JniHandleOwnership.TransferLocalRef)!;
	}
#pragma warning restore 0169
}

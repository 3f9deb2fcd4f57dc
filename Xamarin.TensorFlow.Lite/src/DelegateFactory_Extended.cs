/*
 * Declares the managed contract for the Java DelegateFactory interface: one create method that
 * takes a RuntimeFlavor and returns an IDelegate, with Java callbacks routed through the handler
 * that IDelegateFactoryInvoker supplies.
 */
using System;
using Android.Runtime;
using Java.Lang;

namespace Xamarin.TensorFlow.Lite
{
    // Metadata.xml XPath interface reference: path="/api/package[@name='org.tensorflow.lite']/interface[@name='DelegateFactory']"
    [Register ("org/tensorflow/lite/DelegateFactory", "", "Xamarin.TensorFlow.Lite.IDelegateFactoryInvoker")]
    public interface IDelegateFactory : IJavaObject
    {
        [Register ("create", "(Lorg/tensorflow/lite/RuntimeFlavor;)Lorg/tensorflow/lite/Delegate;", "GetCreate_Lorg_tensorflow_lite_RuntimeFlavor_Handler:Xamarin.TensorFlow.Lite.IDelegateFactoryInvoker, org.tensorflow.tensorflow-lite-api")]
        IDelegate Create (RuntimeFlavor p0);
    }
}

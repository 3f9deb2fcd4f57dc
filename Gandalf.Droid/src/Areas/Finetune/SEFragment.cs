/*
 * Base fragment that gives subclasses an MvvmCross binding context, exposed through DataContext.
 * It also has a bottom-position property that notifies subclasses only when the value really
 * changes. On detach it uses Java reflection to null the support Fragment's private child fragment
 * manager field.
 */
using System;
using Android.Support.V4.App;
using Android.Views;
using Java.Lang.Reflect;
using MvvmCross.Platform.Core;

namespace Gandalf.Droid.Areas.Finetune
{
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;

public class SEFragment : Fragment, IMvxBindingContextOwner
{
    /// <summary>
    /// Looked up once in the static constructor. It stays null if the field does not exist, and
    /// then OnDetach skips the reset.
    /// </summary>
    static Field StaticChildFragmentManagerField;

    static SEFragment()
    {
        Field childFragmentManagerField = null;

        if (StaticChildFragmentManagerField == null)
        {
            try
            {
                // Reflection on the private field. Setting Accessible lets Set write it later.
                childFragmentManagerField = Java.Lang.Class.ForName("android.support.v4.app.Fragment").GetDeclaredField("mChildFragmentManager");
                childFragmentManagerField.Accessible = true;
                }
                catch (Java.Lang.NoSuchFieldException)
            {
                }
                StaticChildFragmentManagerField = childFragmentManagerField;
        }
    }

    public SEFragment()
    {
        // Created in the constructor, so DataContext and Dispose always have a context to work on.
        this.CreateBindingContext();
    }

    #region SegmentedControlBottomPosition
    private float segmentedControlBottomPosition = 0;
    public float SegmentedControlBottomPosition
    {
        get { return segmentedControlBottomPosition; }
        set
        {
            // A change of at most float.Epsilon, or the same value, does not call the hook.
            if (Math.Abs(segmentedControlBottomPosition - value) > float.Epsilon)
            {
                segmentedControlBottomPosition = value;
                SegementControlBottomPositionChanged();
            }
        }
    }

    /// <summary>
    /// Hook for subclasses. It is empty here.
    /// </summary>
    internal virtual void SegementControlBottomPositionChanged()
    {
    }
    #endregion

    public IMvxBindingContext BindingContext { get; set; }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // Bindings are cleared only on a managed dispose, not from a finalizer.
            BindingContext.ClearAllBindings();
        }
        base.Dispose(disposing);
    }

    public override void OnDetach()
    {
        base.OnDetach();

        if (StaticChildFragmentManagerField != null)
        {
            try
            {
                // Any exception from the reflective write is swallowed, so detach always
                // completes.
                StaticChildFragmentManagerField.Set(this, null);

            }
            catch (Exception)
            {
            }
        }
    }
    [MvxSetToNullAfterBinding]
    public virtual object DataContext
    {
        get
        {
            return BindingContext.DataContext;
        }
        set
        {
            BindingContext.DataContext = value;
        }
    }
    }
}

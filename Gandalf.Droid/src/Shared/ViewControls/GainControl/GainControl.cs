/*
 * Lays out one weighted, equal-width GainSliderCompoundControl per item of the bound
 * BassMiddleTrebleSliders collection and draws a GainBackground behind them whose Values array
 * holds one entry per slider. Each time the collection reference or its contents change, every
 * child is discarded and rebuilt, and the background values are reset to a fresh zeroed array.
 * Value reports come in through IGainSliderImplicitHost: the reporting host view is matched
 * against the children to pick the background entry, the drawable is invalidated, and the
 * SliderChanging, SliderChangeBegin and SliderChangeEnd handlers are raised. OnLayout derives the
 * background's padding from the first slider's geometry so the drawing lines up with the slider
 * tracks.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq.Expressions;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Shared.ViewControls.Base;
using Gandalf.ViewModels.FineTuning;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Core;
using MvvmCross.Platform.Core;
using MvvmCross.Platform.WeakSubscription;

namespace Gandalf.Droid.Shared.ViewControls.GainControl
{
    /// <summary>
    /// Registers the Java-side type name so the view can be referenced by that name from Android
    /// layouts.
    /// </summary>
    [Register("GainControl")]
    public class GainControl : LinearLayoutBase<GainControl, GainViewModel>, IGainSliderImplicitHost
    {
        /// <summary>
        /// Public handler fields raised with the GainSliderControl as sender, at the start of a
        /// touch adjustment, on each value step, and at its end.
        /// </summary>
        public EventHandler SliderChangeBegin;
        public EventHandler SliderChanging;
        public EventHandler SliderChangeEnd;

        readonly Dictionary<object, bool> adjustmentsInProgress = new Dictionary<object, bool>();

        float pixelsForLevelText;

        /// <summary>
        /// Also installed as Background; OnLayout and SliderValueChanged reach it through
        /// Background rather than through this field.
        /// </summary>
        GainBackground gainBackground;

        /// <summary>
        /// Weak subscription to the current collection, disposed whenever a different collection is
        /// assigned so the old one stops triggering rebuilds.
        /// </summary>
        MvxNotifyCollectionChangedEventSubscription collectionChangedSubscription;
        ObservableCollection<GainSliderViewModel> gainSliderViewModels;
        /// <summary>
        /// Rebuilt wholesale on every collection change, so its length always equals the collection
        /// count at the time of the last rebuild.
        /// </summary>
        GainSliderCompoundControl[] sliders;

        public GainControl(Context context) : base(context)
        {
            Initialize();
        }

        public GainControl(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            Initialize();
        }

        public GainControl(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            Initialize();
        }

        void Initialize()
        {
            SetClipChildren(false);
            gainBackground = new GainBackground(Resources.DisplayMetrics.Density);
            Background = gainBackground;
        }

        protected override void OnPrepareControl(MvxFluentBindingDescriptionSet<GainControl, GainViewModel> set)
        {
            // Also binds the background's Enabled flag to the view model.
            set.Bind(this).For(t => t.GainSliderViewModels).To(m => m.BassMiddleTrebleSliders);
            set.Bind(gainBackground).For(t => t.Enabled).To(m => m.Enabled);
        }

        public ObservableCollection<GainSliderViewModel> GainSliderViewModels
        {
            get => gainSliderViewModels;
            set
            {
                // Assigning the same collection instance again neither rebuilds the sliders nor
                // resubscribes.
                if (value == gainSliderViewModels)
                {
                    return;
                }

                if (collectionChangedSubscription != null)
                {
                    collectionChangedSubscription.Dispose();
                    collectionChangedSubscription = null;
                }

                gainSliderViewModels = value;

                if (gainSliderViewModels != null)
                {
                    collectionChangedSubscription = gainSliderViewModels.WeakSubscribe(GainSliderViewModelChanged);
                    // Called directly with null event args so the sliders are built for the new
                    // collection right away; the handler ignores its arguments.
                    GainSliderViewModelChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Handles every kind of collection change (add, remove, move, reset) the same way, by
        /// removing all children and recreating one slider per item.
        /// </summary>
        void GainSliderViewModelChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            RemoveAllViews();

            // add the new sliders
            sliders = new GainSliderCompoundControl[gainSliderViewModels.Count];
            for (var j = 0; j < sliders.Length; j++)
            {
                sliders[j] = new GainSliderCompoundControl(Context);
                sliders[j].TextSizeInPixels = pixelsForLevelText;
                // Zero width with weight 1 splits the width evenly: three sliders each get a third
                // of it.
                var layoutParams = new LinearLayout.LayoutParams(0, LayoutParams.MatchParent);
                layoutParams.Weight = 1;
                layoutParams.Gravity = GravityFlags.CenterHorizontal;
                AddView(sliders[j], layoutParams);
            }

            // update the background
            gainBackground.Values = new float[sliders.Length];

            // bind the controls once everything has been layed out
            for (var i = 0; i < sliders.Length; i++)
            {
                // DataContext is set only after all sliders have been added, so any value reports
                // triggered by binding find every slider already among the children.
                sliders[i].DataContext = gainSliderViewModels[i];
            }
        }

        /// <summary>
        /// Stored value is applied to the existing sliders here and also to any sliders created
        /// later during a rebuild.
        /// </summary>
        public float PixelsForLevelText
        {
            get => pixelsForLevelText;
            set
            {
                pixelsForLevelText = value;
                for (var i = 0; i < ChildCount; i++)
                {
                    if (GetChildAt(i) is GainSliderCompoundControl control)
                    {
                        control.TextSizeInPixels = pixelsForLevelText;
                    }
                }
            }
        }

        protected override void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
            base.OnLayout(changed, left, top, right, bottom);

            // update the padding on the background
            if ((Background is GainBackground background) && (ChildCount > 0))
            {
                var slider = GetChildAt(0) as GainSliderCompoundControl;
                // Horizontal padding is the centre x of the first slider, e.g. Left 0 and Width
                // 200 give 100.
                background.Padding = slider.Left + slider.Width / 2;
                // The second child of the first slider sets the vertical extent, extended by 60
                // density-scaled pixels halved, e.g. 60 px at density 2.
                background.PaddingTop = slider.GetChildAt(1).Top + 60 * Resources.DisplayMetrics.Density / 2;
                background.PaddingBottom = Height - slider.GetChildAt(1).Bottom + 60 * Resources.DisplayMetrics.Density / 2;
            }
        }

        // IGainSliderImplicitHost

        public void SliderValueChanged(View host, GainSliderControl slider, float value)
        {
            // find the index of the view
            if (Background is GainBackground background)
            {
                // Counts only GainSliderCompoundControl children that come before the host, so
                // other child types do not shift the index into Values.
                var upd = 0;
                for (var i = 0; i < ChildCount; i++)
                {
                    if (host == GetChildAt(i))
                    {
                        // If the host is not a direct child, nothing is updated and SliderChanging
                        // is not raised.
                        background.Values[upd] = value;
                        background.InvalidateSelf();
                        SliderChanging.Raise(slider);
                        break;
                    }

                    if (GetChildAt(i) is GainSliderCompoundControl)
                    {
                        upd++;
                    }
                }
            }
        }

        /// <summary>
        /// Begin and end are forwarded without the host lookup, so they are raised for any caller,
        /// even one whose host is not a direct child.
        /// </summary>
        public void SliderValueChangeBegin(View host, GainSliderControl slider)
        {
            SliderChangeBegin.Raise(slider);
        }

        public void SliderValueChangeEnd(View host, GainSliderControl slider)
        {
            SliderChangeEnd.Raise(slider);
        }
    }
}

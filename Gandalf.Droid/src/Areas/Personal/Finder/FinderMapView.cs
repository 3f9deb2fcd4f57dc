/*
 * Shows hearing-aid annotations as Google map markers and keeps them in step with a bound
 * ObservableCollection. Add and Reset changes in the collection add or clear markers, and
 * _markerMappingList pairs each marker with its model so the click handlers can find it. Each icon
 * is a bitmap drawn by FinderHiDrawable, and after each added batch every icon is redrawn at the
 * widest annotation's width. Tapping a marker selects it, shows its address and zooms in; tapping
 * the map clears the selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Android.Content;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Graphics;
using Android.Runtime;
using Android.Util;
using Common;
using Gandalf.Droid.Extensions;
using Gandalf.Droid.Shared.Graphics;
using Gandalf.Droid.Shared.ViewControls.MapControl;
using Gandalf.ViewModels.Finder;
using MvvmCross.Binding.Attributes;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Binding.Droid.BindingContext;
using MvvmCross.Binding.Droid.Views;
using Xamarin.Essentials;

namespace Gandalf.Droid.Areas.Personal.Finder {
	public class FinderMapView : MapControl, IMvxBindingContextOwner {
		/// <summary>
		/// Null until the first added batch; from then on every icon is drawn at this width.
		/// </summary>
		private int? _fixedDrawableWidth = null;
		private MarkerOptions _markerOptions = null;
		private ObservableCollection<HiAnnotationModel> _annotations = null;
		/// <summary>
		/// Filled inside main-thread actions, so a marker appears here only once its queued add has
		/// run.
		/// </summary>
		private readonly List<FinderMarkerMapperModel> _markerMappingList = new List<FinderMarkerMapperModel>();

		public FinderMapView(Context context) : base(context) {
			Initialize();
		}

		public FinderMapView(Context context, IAttributeSet attrs) : base(context, attrs) {
			Initialize();
		}

		public FinderMapView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle) {
			Initialize();
		}

		private void Initialize() {
			// The cast throws unless the hosting Context implements IMvxLayoutInflaterHolder;
			// DelayBind holds the bindings until a DataContext is set.
			BindingContext = new MvxAndroidBindingContext(Context, (IMvxLayoutInflaterHolder)Context, null);
			this.DelayBind(() => {
				MvxFluentBindingDescriptionSet<FinderMapView, FinderMapViewModel> set =
					this.CreateBindingSet<FinderMapView, FinderMapViewModel>();

				set.Bind(_segmentedControl).To(
					vm => vm.LocationSegmentedViewModel);

				set.Apply();

				_locationAddress.SetTextStyle(ViewModel.LocationAddressLabelModel.FontStyle);
			});
		}

		protected override void OnMapReady() {
			base.OnMapReady();

			_googleMap.UiSettings.MyLocationButtonEnabled = true;
			_googleMap.MyLocationEnabled = true;
			// Moves the map's own controls 48 dp down from the top and 16 dp in from the right.
			_googleMap.SetPadding(0, (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 48, Context.Resources.DisplayMetrics), (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, 16, Context.Resources.DisplayMetrics), 0);

			// Removing before adding keeps a single subscription if OnMapReady runs more than
			// once.
			_googleMap.MarkerClick -= OnHiMarkerClicked;
			_googleMap.MarkerClick += OnHiMarkerClicked;

			_googleMap.MapClick -= OnMapClik;
			_googleMap.MapClick += OnMapClik;

			_googleMap.MyLocationChange -= OnMyLocationChanged;
			_googleMap.MyLocationChange += OnMyLocationChanged;
		}

		public void AddHearingAidAnnotation(HiAnnotationModel annotation) {
			if (_googleMap == null)
				return;

			// Options are built right away, but the marker is added later on the main thread. Each
			// queued add keeps its own options, so a second call does not change its position.
			_markerOptions = new MarkerOptions();
			_markerOptions.SetPosition(new LatLng(annotation.Location.Latitude, annotation.Location.Longitude));
			// Puts the bitmap's bottom centre, where the bubble's triangle points, on the
			// location.
			_markerOptions.Anchor(0.5f, 1f);
			var markerOptions = _markerOptions;

			MainThread.BeginInvokeOnMainThread(() => {
				// Added without an icon; when the add comes from OnColletionChanged,
				// SetMarkerStaticSize sets the icon afterwards.
				var marker = _googleMap.AddMarker(markerOptions);
				this._markerMappingList.Add(new FinderMarkerMapperModel() {
					Marker = marker,
					HiModel = annotation
				});
			});
		}

		public void ClearHearingAidAnnotations() {
			// Snapshot, so the loop can remove from the live list while iterating the copy;
			// entries added after this call are kept.
			var tmpList = _markerMappingList.ToList();

			MainThread.BeginInvokeOnMainThread(() => {
				foreach (var item in tmpList) {
					// Skips markers whose Java peer handle has already been released.
					if (item.Marker != null && item.Marker.Handle != IntPtr.Zero) {
						item.Marker.Remove();
					}
					this._markerMappingList.Remove(item);
				}
			});
		}
		
		/// <summary>
		/// Width is the shared fixed width once set, else this annotation's own; the height is
		/// always its own, and Draw lays out from the canvas width.
		/// </summary>
		private BitmapDescriptor GetHiMarker(HiAnnotationModel annotation) {
			FinderHiDrawable finderHiDrawable = new FinderHiDrawable(Context);

			this.BindHiDrawableToSource(finderHiDrawable, annotation);

			var image =
				Bitmap.CreateBitmap(_fixedDrawableWidth ?? finderHiDrawable.PossibleWidth(),
					finderHiDrawable.PossibleHeight(),
					Bitmap.Config.Argb8888);

			var canvas = new Canvas(image);
			finderHiDrawable.SetBounds(0, 0, image.Width, image.Height);
			finderHiDrawable.Draw(canvas);

			return BitmapDescriptorFactory.FromBitmap(image);
		}

		private void BindHiDrawableToSource(FinderHiDrawable finderHiDrawable, HiAnnotationModel annotation) {
			// Selection swaps only the three colours; text, font and icon stay the same.
			if (annotation.IsSelected) {
				finderHiDrawable.BorderColor = annotation.SelectedBorderColor.ToDroidColor();
				finderHiDrawable.BackgroundColor = annotation.SelectedBackgroundColor.ToDroidColor();
				finderHiDrawable.IconTextColor = annotation.SelectedIconTextColor.ToDroidColor();
			}
			else {
				finderHiDrawable.BorderColor = annotation.BorderColor.ToDroidColor();
				finderHiDrawable.BackgroundColor = annotation.BackgroundColor.ToDroidColor();
				finderHiDrawable.IconTextColor = annotation.IconTextColor.ToDroidColor();
			}

			finderHiDrawable.Text = annotation.Title.Text;
			finderHiDrawable.TextFontStyle = annotation.TitleFontStyle;
			finderHiDrawable.IconResId = DrawableHelper.GetDrawableId(annotation.Icon);
		}

		private void OnMyLocationChanged(object sender, GoogleMap.MyLocationChangeEventArgs e) {
			// Unsubscribes itself, so the camera follows only the first location fix until
			// OnMapReady subscribes again.
			_googleMap.MyLocationChange -= OnMyLocationChanged;
			this.UpdateMapsCameraPosition(new LatLng(e.Location.Latitude, e.Location.Longitude));
		}

		private void OnMapClik(object sender, GoogleMap.MapClickEventArgs e) {
			// Clears only the first selected entry found and redraws it in unselected colours.
			var result = _markerMappingList.FirstOrDefault(x => x.HiModel != null && x.HiModel.IsSelected);
			if (result == null)
				return;

			result.HiModel.IsSelected = false;

			MainThread.BeginInvokeOnMainThread(() => {
				result.Marker.SetIcon(GetHiMarker(result.HiModel));
				this.HideAddress();
			});
		}

		private void OnHiMarkerClicked(object sender, GoogleMap.MarkerClickEventArgs e) {
			// Taps on markers missing from the list, or on the marker already selected, change
			// nothing.
			var result = _markerMappingList.FirstOrDefault(x => x.Marker.Id == e.Marker.Id);

			if (result?.HiModel == null || result.HiModel.IsSelected)
				return;

			result.HiModel.IsSelected = true;

			MainThread.BeginInvokeOnMainThread(() => {
				e.Marker.SetIcon(GetHiMarker(result.HiModel));
				this.ViewModel.PressedMarkerData = result.HiModel;
				this.ShowAddress(e.Marker.Position, ViewModel.ReadableNewTimeString);
				_googleMap.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(e.Marker.Position, 16));
			});
		}

		private void OnColletionChanged(object sender, NotifyCollectionChangedEventArgs e) {
			if (e.Action == NotifyCollectionChangedAction.Reset) {
				this.ClearHearingAidAnnotations();
			} else if (e.Action == NotifyCollectionChangedAction.Add) {
				// The adds are queued before the icon refresh in SetMarkerStaticSize, so the
				// refresh finds the new markers.
				e.NewItems.OfType<HiAnnotationModel>().ForEach(this.AddHearingAidAnnotation);
				this.SetMarkerStaticSize();
			}
		}

		public ObservableCollection<HiAnnotationModel> Annotations {
			get => _annotations;
			set {
				if (_annotations != null) {
					_annotations.CollectionChanged -= OnColletionChanged;
				}

				_annotations = value;

				if (_annotations != null) {
					_annotations.CollectionChanged += OnColletionChanged;
				}
			}
		}

		/// <summary>
		/// Measures every annotation in the collection, including ones whose markers are still
		/// queued; returns 0 with no collection, and a -1 from PossibleWidth never beats that 0.
		/// </summary>
		private int GetMaximumWidth() {
			int maximumWidth = 0;

			if (_annotations == null)
				return maximumWidth;

			foreach (var annotation in _annotations) {
				FinderHiDrawable finderHiDrawable = new FinderHiDrawable(Context);

				this.BindHiDrawableToSource(finderHiDrawable, annotation);

				maximumWidth = Math.Max(finderHiDrawable.PossibleWidth(), maximumWidth);
			}

			return maximumWidth;
		}

		private void SetMarkerStaticSize() {
			// The width is measured on the calling thread, then every mapped marker is redrawn at
			// it.
			_fixedDrawableWidth = GetMaximumWidth();

			MainThread.BeginInvokeOnMainThread(() => {
				foreach (FinderMarkerMapperModel keyValuePair in _markerMappingList) {
					keyValuePair.Marker.SetIcon(GetHiMarker(keyValuePair.HiModel));
				}
			});
		}

		public IMvxBindingContext BindingContext { get; set; }

		protected override void Dispose(bool disposing) {
			// Handlers and markers are released only when the map exists; bindings are cleared
			// only when disposing is true.
			if (_googleMap != null) {
				_googleMap.MarkerClick -= OnHiMarkerClicked;
				_googleMap.MapClick -= OnMapClik;
				_googleMap.MyLocationChange -= OnMyLocationChanged;

				if (_annotations != null) {
					_annotations.CollectionChanged -= OnColletionChanged;
				}
				this.ClearHearingAidAnnotations();
			}
			if (disposing) {
				this.BindingContext.ClearAllBindings();
			}
			base.Dispose(disposing);
		}

		[MvxSetToNullAfterBinding]
		public virtual object DataContext {
			get => this.BindingContext?.DataContext;
			// Relies on the BindingContext that Initialize creates.
			set => this.BindingContext.DataContext = value;
		}

		protected FinderMapViewModel ViewModel => this.DataContext as FinderMapViewModel;
	}

	public class FinderMarkerMapperModel {
		public Marker Marker { get; set; }

		public HiAnnotationModel HiModel { get; set; }
	}
}

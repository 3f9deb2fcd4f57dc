// Stand-in for FFImageLoading (not served): the image view whose picture is given by a path.
using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace FFImageLoading.Cross
{
    /// <summary>
    /// "res:name" shows the drawable resource of that name; an empty path, or one the host has
    /// no image for, shows nothing. Nothing is fetched from the network.
    /// </summary>
    public class MvxCachedImageView : ImageView
    {
        private const string ResourcePrefix = "res:";
        private string _imagePath;

        public MvxCachedImageView(Context context)
            : base(context)
        {
        }

        public MvxCachedImageView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
        }

        protected MvxCachedImageView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }

        public string ImagePath
        {
            get => _imagePath;
            set
            {
                _imagePath = value;
                var id = value != null && value.StartsWith(ResourcePrefix, StringComparison.Ordinal)
                    ? Resources.GetIdentifier(value.Substring(ResourcePrefix.Length), "drawable", Context.PackageName)
                    : 0;
                if (id == 0)
                {
                    SetImageDrawable(null);
                }
                else
                {
                    SetImageResource(id);
                }
            }
        }
    }
}

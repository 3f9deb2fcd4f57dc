/*
 * Runs the base fade-and-scale page transform, then enlarges the card's program image to 1.2 times
 * and shifts it sideways in proportion to the page position, so the image moves at its own rate.
 */
using Android.Content;
using Android.Views;
using Android.Widget;
using Gandalf.Droid.Shared;
using Gandalf.Droid.Shared.ViewPagerTransformers;

namespace Gandalf.Droid.Areas.Home.Cards
{
    public class CardsTransformer : FadeScaleTransformer
    {
        public CardsTransformer(Context context) : base(context)
        {
        }

        public override void TransformPage(View page, float position)
        {
            base.TransformPage(page, position);

            var image = (page as ViewGroup)?.FindViewById<ImageView>(Resource.Id.programImageView);

            if (image != null)
            {
                image.ScaleX = 1.2f;
                image.ScaleY = 1.2f;
                // Half the page width times position: at position 1 on a 400 px page the image
                // moves 200 px left, and at position 0 it stays centred.
                image.TranslationX = -(page.Width / 2) * position;
            }
        }
    }
}

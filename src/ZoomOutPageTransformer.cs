using System;
using Android.Support.V4.View;
using Android.Views;

namespace PauseIt
{
    /// <summary>
    /// A page beside the current one shrinks and fades by how far it is from the middle.
    /// </summary>
    public class ZoomOutPageTransformer : Java.Lang.Object, ViewPager.IPageTransformer
    {
        private const float MinScale = 0.85f;
        private const float MinAlpha = 0.5f;

        public void TransformPage(View page, float position)
        {
            if (position < -1 || position > 1)
            {
                page.Alpha = 0;
                return;
            }
            var scale = Math.Max(MinScale, 1 - Math.Abs(position));
            page.ScaleX = scale;
            page.ScaleY = scale;
            page.Alpha = MinAlpha + (scale - MinScale) / (1 - MinScale) * (1 - MinAlpha);
        }
    }
}

/*
 * Extends Android's VideoView so that starting and pausing playback also raise events, letting
 * other code follow playback state. Each override runs the base call first, then raises its event.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using System;

namespace PauseIt
{
    public class CustomVideoView : VideoView
    {
        /// <summary>
        /// Handlers receive null for both sender and event args, so they cannot identify the view
        /// from those arguments.
        /// </summary>
        public event EventHandler OnStart;
        public event EventHandler OnStop;

        public CustomVideoView(Context context) : base(context)
        {
        }

        public CustomVideoView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public CustomVideoView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
        }

        public override void Pause()
        {
            base.Pause();
            // With no handler attached the event is null, so this check skips raising it rather
            // than throwing.
            if (OnStop != null)
                OnStop(null, null);
        }

        public override void Start()
        {
            base.Start();
            if (OnStart != null)
                OnStart(null, null);
        }
    }

}

/*
 * Holds one status image or video: its path, URI, creation time, thumbnail and whether it is a
 * video.
 */
using System;
using Android.Graphics;

namespace PauseIt.Models
{
    public class StatusImageData
    {
        public string Path { get; set; }

        public Android.Net.Uri FileUri { get; set; }

        public DateTime CreatedTime { get; set; }

        public Bitmap Thumbnail { get; set; }

        public bool IsVideo { get; set; }
    }
}

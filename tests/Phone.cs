using System;
using System.IO;
using Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PauseIt.Tests
{
    /// <summary>
    /// The app on the Device, in a folder of its own, driven by the Device's commands.
    /// </summary>
    public class Phone
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "pauseit-" + Guid.NewGuid().ToString("N"));
        public Device Device;
        public string Screen;

        /// <summary>
        /// One open of the app; the remote settings are made anew, as in a new process.
        /// </summary>
        public Phone Boot(params string[] extras)
        {
            typeof(FirebaseDBContext).GetProperty(nameof(FirebaseDBContext.Current)).SetValue(null, null);
            Device = new Device(Dir, typeof(MainPageActivity).Assembly);
            Screen = Device.Boot(extras);
            return this;
        }

        public string Run(params string[] commands)
        {
            foreach (var command in commands)
            {
                Screen = Device.Run(command);
            }
            return Screen;
        }

        /// <summary>
        /// Taps a main page button, lets the interstitial load and closes it.
        /// </summary>
        public string Open(string button) => Run("tap " + button, "wait 3", "back");
    }
}

/*
 * Stores the app's counters and flags in one private Android SharedPreferences file named
 * "AppPreferences", exposing each as a typed property whose storage key is the property's own
 * name. Callers reach it through the static Instance, which CreateInstance sets; reading Instance
 * before that call gives null, which ApplicationStart.CreateNotificationChannel would hit. Every
 * getter reads the file afresh and every setter commits at once, so the object caches no values.
 */
using Android.Content;
using Android.Graphics.Pdf;
using System.Text;

namespace PauseIt
{
    public class AppPreferences
    {
        private const string SharedPrefName = "AppPreferences";
        private readonly Context _context;
        /// <summary>
        /// Shared across the app; each call to CreateInstance replaces it, and the newest context
        /// is the one used from then on.
        /// </summary>
        public static AppPreferences Instance;

        public AppPreferences(Context context)
        {
            _context = context;
        }

        public static void CreateInstance(Context context)
        {
            Instance = new AppPreferences(context);
        }

        /// <summary>
        /// The key comes from nameof, so renaming a property changes its key, and values stored
        /// under the old name then read back as the default.
        /// </summary>
        public int InterstitialCount
        {
            get
            {
                return GetValue(nameof(InterstitialCount), 0);
            }
            set
            {
                PutValue(nameof(InterstitialCount), value);
            }
        }

        public int HelpPopupCount
        {
            get
            {
                return GetValue(nameof(HelpPopupCount), 0);
            }
            set
            {
                PutValue(nameof(HelpPopupCount), value);
            }
        }

        public int AppOpenCount
        {
            get
            {
                return GetValue(nameof(AppOpenCount), 0);
            }
            set
            {
                PutValue(nameof(AppOpenCount), value);
            }
        }

        public bool NotSeenAdd
        {
            get
            {
                return GetValue(nameof(NotSeenAdd), false);
            }
            set
            {
                PutValue(nameof(NotSeenAdd), value);
            }
        }

        public bool RateUsCloseManually
        {
            get
            {
                return GetValue(nameof(RateUsCloseManually), false);
            }
            set
            {
                PutValue(nameof(RateUsCloseManually), value);
            }
        }

        public bool AlreadyRated
        {
            get
            {
                return GetValue(nameof(AlreadyRated), false);
            }
            set
            {
                PutValue(nameof(AlreadyRated), value);
            }
        }

        /// <summary>
        /// Unlike the other flags this defaults to true, so a fresh install reads true until
        /// something writes false; ApplicationStart clears it after creating the notification
        /// channel once.
        /// </summary>
        public bool AppOneFirstTime
        {
            get
            {
                return GetValue(nameof(AppOneFirstTime), true);
            }
            set
            {
                PutValue(nameof(AppOneFirstTime), value);
            }
        }

        public int TotalAppOpenCount
        {
            get
            {
                return GetValue(nameof(TotalAppOpenCount), 0);
            }
            set
            {
                PutValue(nameof(TotalAppOpenCount), value);
            }
        }

        /// <summary>
        /// A null or empty name falls back to the class's own file; every call here passes no name,
        /// so all values share that file.
        /// </summary>
        private ISharedPreferences GetSharedPreferences(string prefName = "")
        {
            return _context.GetSharedPreferences(string.IsNullOrEmpty(prefName) ? SharedPrefName : prefName, FileCreationMode.Private);
        }

        private void PutValue(string key, string value)
        {
            ISharedPreferencesEditor editor = GetSharedPreferences().Edit();
            editor.PutString(key, value);
            // Commit writes synchronously before returning, so a read right after the setter sees
            // the new value.
            editor.Commit();
        }

        private void PutValue(string key, int value)
        {
            ISharedPreferencesEditor editor = GetSharedPreferences().Edit();
            editor.PutInt(key, value);
            editor.Commit();
        }

        private void PutValue(string key, bool value)
        {
            ISharedPreferencesEditor editor = GetSharedPreferences().Edit();
            editor.PutBoolean(key, value);
            editor.Commit();
        }

        /// <summary>
        /// For a key that was never written, the given default comes back, e.g. 0 for the counts.
        /// </summary>
        private string GetValue(string key, string defaultValue)
        {
            return GetSharedPreferences().GetString(key, defaultValue);
        }

        private int GetValue(string key, int defaultValue)
        {
            return GetSharedPreferences().GetInt(key, defaultValue);
        }

        private bool GetValue(string key, bool defaultValue)
        {
            return GetSharedPreferences().GetBoolean(key, defaultValue);
        }
    }
}

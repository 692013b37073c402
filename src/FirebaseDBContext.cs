/*
 * Holds one process-wide copy of remote settings, built once by Initialize, which opens the
 * Firebase database, turns on offline persistence and attaches DetailsEventListener instances that
 * overwrite the public fields as "Details" children arrive. Until then the fields keep the
 * defaults set here.
 */
using Firebase;
using Firebase.Database;
using System;

namespace PauseIt
{
    public class FirebaseDBContext
    {
        public const int ServicePeriod = 60;
        public const int RemindBeforeDay = 10;

        public bool NeedToForceUpdate = false;
        public EventHandler NeedToForceChanged;

        public static FirebaseDBContext Current { get; private set; }

        private readonly FirebaseApp _app;
        private readonly FirebaseDatabase _database;

        private DatabaseReference _details;

        #region VariablesToSync
        public String AdPlatform = "Google";
        public String NewAppUrl = "NewAppUrl";
        public String AppVersion = "";
        #endregion

        private FirebaseDBContext(FirebaseApp app)
        {
            _app = app;
            _database = FirebaseDatabase.GetInstance(_app);
            // Firebase requires persistence to be set before the database instance is otherwise
            // used, so this must stay ahead of InitializeReferences.
            _database.SetPersistenceEnabled(true);
            InitializeReferences();
        }

        private void InitializeReferences()
        {
            _details = _database.GetReference("Details");
            _details.AddChildEventListener(new DetailsEventListener(this));
            _details.OrderByKey().AddChildEventListener(new DetailsEventListener(this));
            _details.KeepSynced(true);
        }

        public static void Initialize(FirebaseApp app)
        {
            // Later calls are ignored, even when they pass a different FirebaseApp.
            if (Current == null)
            {
                Current = new FirebaseDBContext(app);
            }
        }
    }
}

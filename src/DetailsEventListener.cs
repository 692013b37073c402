/*
 * Receives child events for the Firebase "Details" node and copies four known keys into the
 * FirebaseDBContext it was given. Added and changed children are handled alike, while cancel, move
 * and remove do nothing, so a removed key keeps its last value.
 */
using Firebase.Database;
using System;

namespace PauseIt
{
    public class DetailsEventListener : Java.Lang.Object, IChildEventListener
    {
        private readonly FirebaseDBContext _dbContext;
        public DetailsEventListener(FirebaseDBContext dbContext)
        {
            _dbContext = dbContext;
        }

        public void OnCancelled(DatabaseError error)
        {

        }

        public void OnChildAdded(DataSnapshot snapshot, string previousChildName)
        {
            UpdateValue(snapshot);
        }

        public void OnChildChanged(DataSnapshot snapshot, string previousChildName)
        {
            UpdateValue(snapshot);
        }

        private void UpdateValue(DataSnapshot snapshot)
        {
            if (snapshot.Key == "AdPlatform")
            {
                _dbContext.AdPlatform = snapshot?.Value?.ToString();
            }
            if (snapshot.Key == "NeedToForceUpdate")
            {
                // Convert.ToBoolean accepts "true" or "false" in any case; a null value gives
                // false and any other text throws FormatException.
                _dbContext.NeedToForceUpdate = Convert.ToBoolean(snapshot?.Value?.ToString());

                // Raised only for this key, with null sender and arguments, after the field
                // already holds the new value.
                _dbContext.NeedToForceChanged?.Invoke(null, null);
            }
            if (snapshot.Key == "NewAppUrl")
            {
                _dbContext.NewAppUrl = snapshot?.Value?.ToString();
            }
            if (snapshot.Key == "AppVersion")
            {
                _dbContext.AppVersion = snapshot?.Value?.ToString();
            }
        }

        public void OnChildMoved(DataSnapshot snapshot, string previousChildName)
        {

        }

        public void OnChildRemoved(DataSnapshot snapshot)
        {

        }
    }
}

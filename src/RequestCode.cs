/*
 * Holds the request code used for storage permission requests.
 */
namespace PauseIt
{
    public class RequestCode
    {
        public const int StoragePermissionRequestCode = 100;
    }
}

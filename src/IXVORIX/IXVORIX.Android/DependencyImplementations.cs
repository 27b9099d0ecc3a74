// The Android head's DependencyService implementations, on the text phone: the device id (kept in a small file next to
// the app's properties file), the store review request and the screen brightness (both shown as they happen).
using System;
using System.IO;
using IXVORIX.DependencyInterfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace IXVORIX.Droid
{
    /// <summary>
    /// Returns one id per device and keeps it in a file, so the same id comes back after the app
    /// restarts.
    /// </summary>
    public class UniqueAppID : IUniqueAppID
    {
        /// <summary>
        /// One lock covers both the file check and the write. Without it, two first calls could
        /// each create and save a different id.
        /// </summary>
        static readonly object gate = new object();
        static string file;
        static string id;

        public string GetCurrentUniqueAppID()
        {
            lock (gate)
            {
                // The id file lives next to the properties file. If that path changes, the cached
                // id is dropped and read again from the new place.
                var path = Path.GetFullPath(Application.PropertiesFile) + ".device-id";
                if (path != file)
                {
                    file = path;
                    // A file that is empty or holds only whitespace counts as missing, and a fresh
                    // id replaces it.
                    id = File.Exists(path) ? File.ReadAllText(path).Trim() : "";
                    if (id.Length == 0)
                    {
                        // The "N" format is 32 hex digits with no hyphens.
                        id = Guid.NewGuid().ToString("N");
                        File.WriteAllText(path, id);
                    }
                }
                return id;
            }
        }
    }

    public class StoreReview : IStoreReview
    {
        public void RequestAppReview()
        {
            Phone.Current?.Show("review", "the Play Store asks for a review of the app");
        }
    }

    public class BrightnessService : IBrightnessService
    {
        /// <summary>
        /// The value is kept in memory only, so every run starts at 0.5. The setter stores whatever
        /// it is given.
        /// </summary>
        static float brightness = 0.5f;

        public float GetBrightness()
        {
            return brightness;
        }

        public void SetBrightness(float value)
        {
            brightness = value;
            // Invariant culture always prints a dot as the decimal separator. "0.##" keeps at most
            // two decimals, so 0.756 prints "0.76" and 1 prints "1".
            Phone.Current?.Show("brightness", value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}

/*
 * Registered as the ISocialSharingService by the Dependency attribute; the name is both the
 * temporary file's name and the chooser's title.
 */
using System.IO;
using Android.Content;
using EvreNix.Droid.Services;
using EvreNix.Mobile.Services;
using Application = Android.App.Application;

[assembly: Xamarin.Forms.Dependency(typeof(AndroidSocialSharingService))]

namespace EvreNix.Droid.Services
{
    /// <summary>
    /// Saves the image to a file and offers it to Android's share sheet under its name.
    /// </summary>
    public class AndroidSocialSharingService : ISocialSharingService
    {
        public void Share(Stream image, string name)
        {
            var path = Path.Combine(Path.GetTempPath(), name);
            // File.Create replaces any earlier file of that name; copying starts at the stream's
            // current position.
            using (var file = File.Create(path))
                image.CopyTo(file);

            var intent = new Intent(Intent.ActionSend);
            intent.SetType("image/png");
            intent.PutExtra(Intent.ExtraStream, Android.Net.Uri.Parse("file://" + path));
            var chooser = Intent.CreateChooser(intent, name);
            // Android needs NewTask to start an activity from the application context rather than
            // from an activity.
            chooser.AddFlags(ActivityFlags.NewTask);
            Application.Context.StartActivity(chooser);
        }
    }
}

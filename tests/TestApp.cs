using System;
using System.IO;
using EvreNix.Droid;
using EvreNix.Mobile.Helpers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvreNix.Tests
{
    /// <summary>
    /// Each test starts with the settings of a new install, in a file of its own, and a new phone.
    /// </summary>
    public abstract class TestApp
    {
        protected TestApp()
        {
            Settings.FilePath = Path.Combine(Path.GetTempPath(), "evrenix-" + Guid.NewGuid() + ".json");
            Xamarin.Forms.Forms.Init(null, null);
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
        }

        protected static Stubs.Device.Device NewDevice() => new Stubs.Device.Device(typeof(MainActivity).Assembly);

        /// <summary>A user who skipped registration, on program day n.</summary>
        protected static void SkippedOnDay(int day)
        {
            Settings.RegistrationSkipped = true;
            Settings.StartDate = DateTime.Now.AddDays(1 - day).AddMinutes(-1);
        }
    }
}

/*
 * Every getter reads and deserializes the whole JSON file, and every setter loads it, changes one
 * field and writes the whole object back, so nothing is cached in memory and each read reflects
 * the file at that moment. Until a value has been set it reads as its default: zero, null, false
 * or DateTime.MinValue.
 */
using Newtonsoft.Json;
using System;
using System.IO;

namespace EvreNix.Mobile.Helpers
{
    /// <summary>
    /// The user's settings, kept in a plain file in the app's own data folder so that every start
    /// of the app, and the reminder receivers, read what an earlier one wrote.
    /// </summary>
    public static class Settings
    {
        /// <summary>
        /// The object serialized to the file; Json.NET matches its public fields by name, so
        /// renaming one loses the value stored under the old name.
        /// </summary>
        class Values
        {
            public int SchoolId;
            public int UserType;
            public string Name;
            public string Email;
            public int UserId;
            public DateTime StartDate;
            public DateTime ReminderTime;
            public bool RegistrationSkipped;
            public long QuotesStatus;
        }

        /// <summary>
        /// Public and not readonly, so assigning another path moves every later load and save;
        /// DoNotVerify returns the folder path without checking that it exists.
        /// </summary>
        public static string FilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify), "settings.json");

        static Values Load()
        {
            return File.Exists(FilePath) ? JsonConvert.DeserializeObject<Values>(File.ReadAllText(FilePath)) : new Values();
        }

        static void Save(Action<Values> change)
        {
            var values = Load();
            change(values);
            // The folder may not exist yet; CreateDirectory does nothing when it already does.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(values));
        }

        public static int SchoolId
        {
            get { return Load().SchoolId; }
            set { Save(v => v.SchoolId = value); }
        }

        public static int UserType
        {
            get { return Load().UserType; }
            set { Save(v => v.UserType = value); }
        }

        public static string Name
        {
            get { return Load().Name; }
            set { Save(v => v.Name = value); }
        }

        public static string Email
        {
            get { return Load().Email; }
            set { Save(v => v.Email = value); }
        }

        public static int UserId
        {
            get { return Load().UserId; }
            set { Save(v => v.UserId = value); }
        }

        public static DateTime StartDate
        {
            get { return Load().StartDate; }
            set { Save(v => v.StartDate = value); }
        }

        public static DateTime ReminderTime
        {
            get { return Load().ReminderTime; }
            set { Save(v => v.ReminderTime = value); }
        }

        public static bool RegistrationSkipped
        {
            get { return Load().RegistrationSkipped; }
            set { Save(v => v.RegistrationSkipped = value); }
        }

        public static long QuotesStatus
        {
            get { return Load().QuotesStatus; }
            set { Save(v => v.QuotesStatus = value); }
        }
    }
}

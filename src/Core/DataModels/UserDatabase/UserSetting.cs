/*
 * Keeps each setting as a text row in a setting table, keyed by the property's own name through
 * CallerMemberName, so renaming a property drops its stored value back to the default. The cloud
 * account's values go to the application database, and the rest go to the current group's user
 * database, so they follow group changes. Get returns the default when no row exists and parses
 * stored text back with Enum.Parse or Convert.ChangeType. The two start-up flags live only in
 * memory.
 */
using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace GroundSchool.Core.DataModels.UserDatabase
{
    /// <summary>The user's settings, kept in the current group's user database; the cloud account's in the program's (ApplicationData.db).</summary>
    public static class UserSetting
    {
        /// <summary>True at every program start, until the main menu has loaded.</summary>
        public static bool IsStartup { get; set; } = true;

        /// <summary>True at every program start, until the start-up sync has run.</summary>
        public static bool SyncOnStartup { get; set; } = true;

        public static string ApplicationTitle => DataManager.CurrentGroup?.Title ?? "Ground School";

        /// <summary>
        /// Stored in the application database, so the same account applies whichever group is
        /// current; empty text when never set.
        /// </summary>
        public static string Email { get => Get("", DataManager.AppDb); set => Set(value, DataManager.AppDb); }

        /// <summary>Kept encrypted for the current Windows user (DPAPI); a password stored before in plain text is read as it is.</summary>
        public static string Password
        {
            get
            {
                var value = Get("", DataManager.AppDb);
                // Empty text is returned untouched. Text that isn't Base64 raises FormatException,
                // and text DPAPI can't decrypt raises CryptographicException; both return the
                // stored text itself, which is how an older plain-text password still reads.
                try
                {
                    return value == "" ? value : Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(value), null, DataProtectionScope.CurrentUser));
                }
                catch (Exception e) when (e is FormatException || e is CryptographicException)
                {
                    return value;
                }
            }
            // Null and empty skip encryption; Convert.ToString writes null as empty text, which
            // the getter then returns unchanged.
            set => Set(string.IsNullOrEmpty(value) ? value : Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.CurrentUser)), DataManager.AppDb);
        }

        public static bool IsCloudLoggedIn { get => Get(false, DataManager.AppDb); set => Set(value, DataManager.AppDb); }

        public static bool IsAutoSync { get => Get(false, DataManager.AppDb); set => Set(value, DataManager.AppDb); }

        public static bool ShowDemoView { get => Get(true); set => Set(value); }

        public static bool ShowAudioReminder { get => Get(true); set => Set(value); }

        public static bool ShowUnpopulatedAcsCodes { get => Get(false); set => Set(value); }

        public static StudyStatus.ShareVariant StatusShareVariant { get => Get(StudyStatus.ShareVariant.Ask); set => Set(value); }

        public static bool StudyStatusResultsLoaded { get => Get(false); set => Set(value); }

        public static int ReviewFontSize { get => Get(14); set => Set(value); }

        public static int ReviewWindowWidth { get => Get(900); set => Set(value); }

        public static int ReviewWindowHeight { get => Get(700); set => Set(value); }

        public static bool FitExplanationImage { get => Get(true); set => Set(value); }

        public static bool DefinitionUnderline { get => Get(true); set => Set(value); }

        public static int QuizQuestionFontSize { get => Get(14); set => Set(value); }

        public static int QuizExplanationFontSize { get => Get(14); set => Set(value); }

        public static int QuizScreenMode { get => Get(0); set => Set(value); }

        public static bool ShowTimer { get => Get(true); set => Set(value); }

        public static bool AudioAutoAdvance { get => Get(true); set => Set(value); }

        public static bool AudioLoopToBeginning { get => Get(false); set => Set(value); }

        public static string CurrentQuestionLanguage { get => Get("en"); set => Set(value); }

        public static string CurrentExplanationLanguage { get => Get("en"); set => Set(value); }

        static T Get<T>(T defaultValue, string db = null, [CallerMemberName] string name = null)
        {
            var value = Db.Scalar(db ?? DataManager.UserDb, "SELECT value FROM setting WHERE name = @p0", name) as string;
            // With no row, the getter returns the property's declared default, which isn't written
            // until a setter runs.
            if (value == null)
                return defaultValue;
            // Enums are stored by name, e.g. ShareVariant.Ask as "Ask", and parsed back; other
            // types go through ChangeType, so "14" becomes 14 and "True" becomes true. Text that
            // doesn't parse throws rather than falling back.
            return typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), value) : (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Every value is written as invariant-culture text, so numbers read back the same whatever
        /// the machine's culture.
        /// </summary>
        static void Set<T>(T value, string db = null, [CallerMemberName] string name = null) =>
            Db.Execute(db ?? DataManager.UserDb, "INSERT OR REPLACE INTO setting(name, value) VALUES(@p0, @p1)", name, Convert.ToString(value, CultureInfo.InvariantCulture));
    }
}

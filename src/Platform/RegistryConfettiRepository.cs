/*
 * Keeps unlock codes as string values under one current-user registry key, named Code0, Code1 and
 * so on by the count already stored.
 */
using System.Collections.Generic;
using System.Linq;
using GroundSchool.Core.Unlock;
using Microsoft.Win32;

namespace GroundSchool
{
    /// <summary>Keeps the unlock codes in the Windows registry (Mono emulates it in a folder of the user's).</summary>
    public class RegistryConfettiRepository : IConfettiRepository
    {
        private const string KeyPath = @"Software\GroundSchool\Confetti";

        public IEnumerable<string> Load()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(KeyPath))
            {
                // A missing key gives an empty list, and non-string values come back as null
                // entries.
                return key?.GetValueNames().Select(name => key.GetValue(name) as string).ToList() ?? new List<string>();
            }
        }

        public void Save(string confetti)
        {
            using (var key = Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue("Code" + key.ValueCount, confetti);
            }
        }

        public void Clear()
        {
            // False makes deleting an absent key a no-op instead of an error.
            Registry.CurrentUser.DeleteSubKeyTree(KeyPath, false);
        }
    }
}

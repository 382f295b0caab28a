/*
 * Extension readers that turn a SQL NULL column into null for strings and 0 for numbers,
 * converting whatever type SQLite returned.
 */
using System;
using System.Data;

namespace GroundSchool.Core.DataModels
{
    internal static class DbRecord
    {
        public static string Str(this IDataRecord r, int i) => r.IsDBNull(i) ? null : Convert.ToString(r.GetValue(i));

        public static int Int(this IDataRecord r, int i) => r.IsDBNull(i) ? 0 : Convert.ToInt32(r.GetValue(i));

        public static long Long(this IDataRecord r, int i) => r.IsDBNull(i) ? 0 : Convert.ToInt64(r.GetValue(i));
    }
}

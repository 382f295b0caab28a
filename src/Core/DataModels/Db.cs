/*
 * Wraps SQLite access so that each public call opens its own connection to the given file, builds
 * a command with positional parameters, runs it and disposes everything before returning. Query,
 * Scalar and Execute share Open and Command, while ExecuteScript runs unparameterised text inside
 * a transaction. No connection or state is kept between calls, so callers pass the database path
 * every time.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;

namespace GroundSchool.Core.DataModels
{
    /// <summary>
    /// SQLite access: each call opens the database file, runs one statement (or script) and closes it.
    /// Arguments are bound in order to @p0, @p1, ...
    /// </summary>
    internal static class Db
    {
        /// <summary>
        /// Calls map once per row while the reader is open; map must copy values out, since the
        /// record it receives moves on at the next Read.
        /// </summary>
        public static List<T> Query<T>(string dbPath, string sql, Func<IDataRecord, T> map, params object[] args)
        {
            var list = new List<T>();
            using (var connection = Open(dbPath))
            using (var command = Command(connection, sql, args))
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    list.Add(map(reader));
                }
            }
            return list;
        }

        public static object Scalar(string dbPath, string sql, params object[] args)
        {
            using (var connection = Open(dbPath))
            using (var command = Command(connection, sql, args))
            {
                var value = command.ExecuteScalar();
                // A NULL result becomes null, and so does an empty result set, so callers can use
                // ?? for a default.
                return value == DBNull.Value ? null : value;
            }
        }

        public static int Execute(string dbPath, string sql, params object[] args)
        {
            using (var connection = Open(dbPath))
            using (var command = Command(connection, sql, args))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>Runs a whole SQL script in one transaction.</summary>
        public static void ExecuteScript(string dbPath, string script)
        {
            using (var connection = Open(dbPath))
            using (var transaction = connection.BeginTransaction())
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = script;
                // If this throws, Commit is skipped and disposing the transaction rolls the whole
                // script back.
                command.ExecuteNonQuery();
                transaction.Commit();
            }
        }

        private static SqliteConnection Open(string dbPath)
        {
            // Creates the file's folder first so that SQLite can create a missing database file on
            // first use.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(dbPath)));
            var connection = new SqliteConnection("Data Source=" + dbPath + ";Version=3;");
            connection.Open();
            return connection;
        }

        private static SqliteCommand Command(SqliteConnection connection, string sql, object[] args)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            for (var i = 0; i < args.Length; i++)
            {
                // C# null is bound as DBNull so it reaches SQL as NULL; e.g. args (5, null) bind
                // @p0 = 5 and @p1 = NULL.
                command.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            }
            return command;
        }
    }
}

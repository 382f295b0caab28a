/*
 * Stores graded quiz results in the result table of the user database and reads score histories
 * back for the progress chart. Each result is turned into one JSON record holding the test, score,
 * ISO date, simulated flag and per-chapter percents. That record is saved as the row's data and is
 * also what gets shared with the cloud. Results fetched from the account are inserted together
 * with their cloud id. Progress queries filter by test and, for simulated tests, by mode, and are
 * ordered by timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonLibrary.Exceptions;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.Services;
using Newtonsoft.Json.Linq;

namespace GroundSchool.Core.StudyProgress
{
    public class ProgressPoint
    {
        public DateTime Date { get; set; }

        public int Score { get; set; }
    }

    /// <summary>What the progress chart shows: its series, title and the chapters it can show one by one.</summary>
    public class ProgressSeriesDescriptor
    {
        public string Variant { get; set; }

        public string Title { get; set; }

        public string YLabel => "Score (%)";

        public List<Chapter> Chapters { get; set; }
    }

    /// <summary>Graded results in the user database (shared ones carry their cloud id) and the progress drawn from them.</summary>
    public class StudyProgressService : IStudyProgressService
    {
        /// <summary>
        /// Simulated is both a chart variant and the stored mode of simulated results; All and
        /// Single only select chart variants. Non-simulated results are stored with mode STUDY.
        /// </summary>
        const string Simulated = "SIMULATEDTEST", All = "ALLCHAPTERS", Single = "SINGLECHAPTER";
        readonly ApiCloudService api;

        public StudyProgressService(SyncCloudService syncCloudService)
        {
            api = syncCloudService.Api;
        }

        public long SaveResult(QuizResult result)
        {
            var record = Record(result);
            // Each saved result also queues a telemetry record with its test, score and date.
            TelemetryService.Add(new { testId = record["testId"], score = record["score"], date = record["date"] });
            // A local save passes no cloud id, so the row gets shared = 0 and a null cloud_id. The
            // returned value is the new row id, which MarkShared takes as resultId.
            return Insert(record, null);
        }

        public void ResetAll() => Db.Execute(DataManager.UserDb, "DELETE FROM result");

        public ProgressSeriesDescriptor GetProgressSeriesDescriptor(string studyMode, int testId) => new ProgressSeriesDescriptor
        {
            Variant = studyMode,
            Title = (studyMode == Simulated ? "Simulated tests: " : "All results: ") + Test.GetById(testId)?.FormattedNameAbbreviation,
            Chapters = Chapter.ForTest(testId)
        };

        /// <summary>Scores of the test's simulated tests, of all its results, or one chapter's percent in each result.</summary>
        public List<ProgressPoint> GetStudyProgress(string variant, int testId, int chapterId)
        {
            if (variant != Simulated && variant != All && variant != Single)
                return new List<ProgressPoint>();
            // @p1 is 1 only for the simulated variant, so only that variant filters on mode. For
            // example, ALLCHAPTERS gives @p1 = 0, the mode test is skipped, and every result of
            // the test is returned.
            var points = Db.Query(DataManager.UserDb, "SELECT timestamp, score, data FROM result WHERE test_id = @p0 AND (@p1 = 0 OR mode = @p2) ORDER BY timestamp",
                r => new { Date = DateTime.Parse(r.Str(0)), Score = r.Int(1), Chapters = JObject.Parse(r.Str(2))["chapters"] }, testId, variant == Simulated ? 1 : 0, Simulated);
            // For a single chapter, results without that chapter's key are skipped, and the stored
            // percent becomes the point's score. Keys are chapter ids as strings, the way Record
            // writes them.
            return variant == Single
                ? points.Where(p => p.Chapters?[chapterId.ToString()] != null).Select(p => new ProgressPoint { Date = p.Date, Score = (int)p.Chapters[chapterId.ToString()] }).ToList()
                : points.Select(p => new ProgressPoint { Date = p.Date, Score = p.Score }).ToList();
        }

        /// <summary>Adds the account's shared results (from any device) that are not here yet.</summary>
        public async Task<Result> GetStudyStatusResultsAsync()
        {
            var result = await api.PostWithAccountAsync("cloud/studystatus/results").ConfigureAwait(false);
            if (result.IsSuccess)
            {
                // Each item holds the shared record under "result" and its cloud id under "id";
                // the insert uses INSERT OR IGNORE, so rows the table rejects as duplicates are
                // skipped.
                foreach (var shared in result.Value)
                    Insert((JObject)shared["result"], (long)shared["id"]);
            }
            return result;
        }

        /// <summary>The result as it is stored and shared: test, score, date, simulated, each chapter's percent.</summary>
        internal static JObject Record(QuizResult result) => new JObject
        {
            ["testId"] = result.TestId,
            ["score"] = result.Score,
            ["date"] = result.Date.ToString("s"),
            ["simulated"] = SessionManager.Current.StudyMode.IsSimulatedTest,
            ["chapters"] = new JObject(result.StudyAreas.Select(a => new JProperty(a.Key.ToString(), a.Value.Percent)))
        };

        internal static void MarkShared(long resultId, long cloudId) =>
            Db.Execute(DataManager.UserDb, "UPDATE result SET shared = 1, cloud_id = @p1 WHERE id = @p0", resultId, cloudId);

        /// <summary>
        /// Simulated records are stored with mode SIMULATEDTEST and all others with STUDY. The data
        /// column keeps the record as compact JSON.
        /// </summary>
        static long Insert(JObject record, long? cloudId) => Convert.ToInt64(Db.Scalar(DataManager.UserDb,
            "INSERT OR IGNORE INTO result(test_id, mode, score, timestamp, shared, data, cloud_id) VALUES(@p0, @p1, @p2, @p3, @p4, @p5, @p6); SELECT last_insert_rowid();",
            (int)record["testId"], (bool)record["simulated"] ? Simulated : "STUDY", (int)record["score"], (string)record["date"], cloudId.HasValue ? 1 : 0,
            record.ToString(Newtonsoft.Json.Formatting.None), cloudId));
    }
}

/*
 * Runs the cloud, update, message and unlock clients end to end against a server started once for
 * the class and held in a static field. Each test makes one or more device data folders through
 * Device, which registers an always-reachable Reachability, points the data at the server, signs
 * in and asserts that the account is valid. Use switches the registered ApplicationData back to an
 * earlier device, so two devices can share one account within a test. Tests set Server to Down to
 * drive the unreachable paths. Ui and Repository keep in memory what the code under test hands
 * them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using CommonLibrary.Network;
using GroundSchool.Core;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;
using GroundSchool.Core.Extensions;
using GroundSchool.Core.Network;
using GroundSchool.Core.Network.Update;
using GroundSchool.Core.Services;
using GroundSchool.Core.StudyProgress;
using GroundSchool.Core.Unlock;
using TinyIoC;
using Xunit;
using TaskStatus = GroundSchool.Core.Network.TaskStatus;

namespace GroundSchool.Tests.Core
{
    public class CloudTests
    {
        /// <summary>
        /// Tests assign this to Server to get the Unreachable error. They expect nothing to answer
        /// at port 1 on the loopback address.
        /// </summary>
        const string Down = "http://127.0.0.1:1/";
        /// <summary>
        /// Assigned once, when the class is first used, so every test in the class talks to the
        /// same server. Accounts made by one test stay there, which is why each test signs in with
        /// its own email.
        /// </summary>
        static readonly string server = TestData.StartServer(out _);

        /// <summary>
        /// Reports every host as reachable, so the failures the tests expect come only from the
        /// server address and never from this check.
        /// </summary>
        class Online : Reachability
        {
            public override bool IsHostReachable(string url) => true;
        }

        /// <summary>
        /// Records each status in call order. Then runs after the entry is logged, so a test can
        /// react to a status while the task is still running. Last throws if nothing has been
        /// logged yet.
        /// </summary>
        class Ui : ITaskUI
        {
            public readonly List<Tuple<TaskStatus, string, float>> Log = new List<Tuple<TaskStatus, string, float>>();
            public Action<TaskStatus> Then;

            public TaskStatus Last => Log.Last().Item1;

            public void SetStatus(TaskStatus status, string text, float progressValue)
            {
                Log.Add(Tuple.Create(status, text, progressValue));
                Then?.Invoke(status);
            }
        }

        /// <summary>
        /// Load returns a copy, so a caller that enumerates it is not affected by a later Save or
        /// Clear. Codes is public so a test can seed or inspect it directly.
        /// </summary>
        class Repository : IConfettiRepository
        {
            public readonly List<string> Codes = new List<string>();

            public IEnumerable<string> Load() => Codes.ToList();

            public void Save(string confetti) => Codes.Add(confetti);

            public void Clear() => Codes.Clear();
        }

        /// <summary>
        /// Builds a new client on each access.
        /// </summary>
        static ApiCloudService Api => new ApiCloudService(new Online());

        /// <summary>A new device (data folder) signed in to the cloud account.</summary>
        static TestApplicationData Device(string email, bool install = true)
        {
            // Registered before TestData.Start and before the account check, so that code
            // resolving Reachability from the container gets Online.
            TinyIoCContainer.Current.Register(typeof(Reachability), new Online());
            var data = TestData.Start(install);
            data.Server = server;
            UserSetting.Email = email;
            UserSetting.Password = "secret";
            UserSetting.IsCloudLoggedIn = true;
            // Server must already be set here, because the account check goes to it. It blocks on
            // Result. Calling Device twice with the same email gives two devices on one account.
            Assert.True(new AccountService(Api).IsAccountValidAsync().Result.IsSuccess);
            return data;
        }

        static QuizResult Result(int score, int day)
        {
            // Grades an empty session only to get a QuizResult object, then overwrites its fields.
            // Day picks the day of the month within a fixed month, so a larger day gives a later
            // date.
            var adapter = new QuizAdapter(new StudySession());
            adapter.Grade();
            var result = adapter.Result;
            result.TestId = 1;
            result.Score = score;
            result.Date = new DateTime(2026, 12, day);
            return result;
        }

        static void Use(TestApplicationData data)
        {
            TinyIoCContainer.Current.Register(typeof(ApplicationData), data);
            // Called after each switch between devices in these tests.
            data.ResetMemoization();
        }

        [Fact]
        public async Task SessionCopiedToCloudAndBack()
        {
            Device("sessions@school.example");
            var sessions = new SessionService(new DbTableSessionStorage(), new SessionCloudService(Api));
            var session = SessionManager.Current;
            session.Name = "Weather";
            session.ChapterIds = new List<int> { 2 };
            var localId = await sessions.SaveAsync(session);
            // The cloud copy gets its own id, which IsCloudSession tells apart from the local id.
            var cloudId = (await sessions.CopyToCloudAsync(localId)).Value;
            Assert.True(sessions.IsCloudSession(cloudId) && !sessions.IsCloudSession(localId));
            Assert.True((await sessions.RenameAsync(cloudId, "Fronts")).IsSuccess);
            var listed = Assert.Single((await sessions.GetCloudListAsync()).Value);
            // The renamed cloud session is the only one listed, and its GroupId is 1.
            Assert.Equal(Tuple.Create(cloudId, 1, "Fronts"), Tuple.Create(listed.Id, listed.GroupId, listed.Name));

            var copyId = (await sessions.CopyToLocalAsync(cloudId)).Value;
            var copy = (await sessions.LoadAsync(copyId)).Value;
            Assert.Equal(new[] { 2 }, copy.ChapterIds);
            Assert.Equal("Fronts", copy.Name);
            // Copying back adds a second local session beside the original rather than replacing
            // it.
            Assert.Equal(new[] { copyId, localId }.OrderBy(x => x), (await sessions.GetLocalListAsync()).Select(s => s.Id).OrderBy(x => x));

            Assert.True((await sessions.DeleteAsync(cloudId)).IsSuccess);
            Assert.Empty((await sessions.GetCloudListAsync()).Value);
            Assert.True((await sessions.LoadAsync(cloudId)).IsFailure);
            // With no email set, the copy fails with NoAccount.
            UserSetting.Email = "";
            Assert.Equal(ApiCloudService.NoAccount, (await sessions.CopyToCloudAsync(localId)).Error);
        }

        [Fact]
        public async Task SyncKeepsTheNewerRecordOnEachDevice()
        {
            var a = Device("sync@school.example");
            var sync = new SyncCloudService(new SessionCloudService(Api));
            // Device a sets stack 3 on question 101 and favourites 102, then syncs them into the
            // account.
            Stack.SetForQuestionId(3, 101);
            Favorite.Toggle(102);
            Assert.True((await sync.SyncUserDataAsync()).IsSuccess);

            // Device b signs in to the same account. Its first sync must bring a's stack and
            // favourite, checked on the next two lines. Its later change of 101 to stack 2 is
            // synced after that.
            var b = Device("sync@school.example");
            Stack.SetForQuestionId(4, 103);
            await sync.SyncUserDataAsync();
            Assert.Equal(3, Stack.ForQuestionId(101).StackNumber);
            Assert.True(Favorite.IsFavorite(102));
            Stack.SetForQuestionId(2, 101);
            await sync.SyncUserDataAsync();

            // Back on a, un-favouriting 102 and syncing yields b's newer stack for 101 and b's
            // stack 4 for 103. For each key the later change wins on both sides.
            Use(a);
            Favorite.Toggle(102);
            await sync.SyncUserDataAsync();
            Assert.Equal(new[] { 2, 4 }, new[] { Stack.ForQuestionId(101).StackNumber, Stack.ForQuestionId(103).StackNumber });
            Assert.False(Favorite.IsFavorite(102));

            // With the email cleared, a's sync does not reach the account. So b's next sync sees
            // the favourite removal made earlier, but not mark 105.
            UserSetting.Email = "";
            Mark.Toggle(105);
            await sync.SyncUserDataAsync();
            Use(b);
            await sync.SyncUserDataAsync();
            Assert.False(Favorite.IsFavorite(102));
            Assert.False(Mark.IsMarked(105));
        }

        [Fact]
        public async Task CredentialErrorsAndUnreachableOrRefusingServerGiveFailures()
        {
            var data = Device("errors@school.example");
            var accounts = new AccountService(Api);
            // Both the email and the three-character password are invalid here, and the error text
            // has two lines.
            Assert.Equal(2, accounts.IsValidCredentials("pilot@", "abc").Error.Split('\n').Length);
            Assert.True(accounts.IsValidCredentials("pilot@school.example", "abcd").IsSuccess);
            UserSetting.Password = "wrong";
            // The account already exists with password "secret", so the wrong password gives the
            // server's wrong-credentials text.
            Assert.Equal("Wrong email or password.", (await accounts.IsAccountValidAsync()).Error);

            var sync = new SyncCloudService(new SessionCloudService(Api));
            var licence = new SiteLicenseService(accounts, sync, new SettingCloudService(Api, new Online()), new DataService(), new Online());
            // The licence calls are refused by the server, and its refusal text reaches the caller
            // unchanged. Login, seat and check all fail.
            Assert.Equal("The licence server refused the request.", (await licence.LogInAsync("pilot@school.example", "secret")).Error);
            Assert.False(licence.IsLoggedIn);
            Assert.True((await licence.RegisterSeatAsync()).IsFailure && (await licence.CheckAsync()).IsFailure);

            data.Server = Down;
            Assert.Equal(ApiCloudService.Unreachable, (await sync.SyncUserDataAsync()).Error);
            Assert.Equal(ApiCloudService.Unreachable, (await new MessageService().GetAllMessagesAsync()).Error);
            Assert.Equal(ApiCloudService.Unreachable, (await licence.LogInAsync("pilot@school.example", "secret")).Error);
        }

        [Fact]
        public async Task ResultsProgressSharingAndTelemetry()
        {
            var first = Device("results@school.example");
            var progress = new StudyProgressService(new SyncCloudService(new SessionCloudService(Api)));
            var telemetry = new TelemetryService(Api, new Online());
            var result = Result(80, 1);
            // One of two correct in area 2 gives the score of 50 expected for SINGLECHAPTER with
            // chapter 2.
            result.StudyAreas[2] = new AreaResult { Correct = 1, Total = 2 };
            var id = progress.SaveResult(result);
            // The second result is saved in simulated-test mode, so it counts under SIMULATEDTEST
            // as well as ALLCHAPTERS.
            SessionManager.Current.StudyMode = new SimulatedTestMode();
            progress.SaveResult(Result(90, 2));
            int[] Scores(string variant, int testId = 1, int chapterId = 0) => progress.GetStudyProgress(variant, testId, chapterId).Select(p => p.Score).ToArray();
            Assert.Equal(new[] { 80, 90 }, Scores("ALLCHAPTERS"));
            Assert.Equal(new[] { 90 }, Scores("SIMULATEDTEST"));
            Assert.Equal(new[] { 50 }, Scores("SINGLECHAPTER", chapterId: 2));
            // Test id 2 and an unknown variant both give no scores.
            Assert.Empty(Scores("ALLCHAPTERS", 2).Concat(Scores("OTHER")));

            // While the server is down, sharing throws and telemetry keeps its records. After the
            // server is restored, both succeed and the records are gone.
            first.Server = Down;
            Assert.ThrowsAny<Exception>(() => StudyStatus.ShareResult(id, result));
            Assert.True((await telemetry.SendAsync()).IsFailure && telemetry.HasRecords);
            first.Server = server;
            StudyStatus.ShareResult(id, result);
            Assert.True((await telemetry.SendAsync()).IsSuccess && !telemetry.HasRecords);

            // A new device on the same account receives only the shared 80 result. Fetching twice
            // must not add it twice.
            Device("results@school.example");
            await progress.GetStudyStatusResultsAsync();
            await progress.GetStudyStatusResultsAsync();
            Assert.Equal(new[] { 80 }, Scores("ALLCHAPTERS"));
            // The first device already holds both results locally. Fetching adds no duplicate of
            // the shared one.
            Use(first);
            await progress.GetStudyStatusResultsAsync();
            Assert.Equal(new[] { 80, 90 }, Scores("ALLCHAPTERS"));
            progress.ResetAll();
            Assert.Empty(Scores("ALLCHAPTERS"));
        }

        [Fact]
        public async Task MessagesNotViewedAreRecent()
        {
            Device("messages@school.example");
            var all = (await new MessageService().GetAllMessagesAsync()).Value;
            // Before anything is viewed, all four messages are recent.
            Assert.Equal(new[] { 1, 2, 3, 4 }, all.GetRecentMessages().Select(m => m.Id));
            // Marking the normal-importance messages as viewed leaves 2 (critical) and 3 (high) as
            // the recent ones.
            all.GetNormalImportanceMessages().MarkMessagesAsViewed();
            var recent = all.GetRecentMessages();
            Assert.Equal(new[] { 2, 3 }, recent.Select(m => m.Id));
            Assert.Equal(2, Assert.Single(recent.GetCriticalImportanceMessages()).Id);
            Assert.Equal(3, Assert.Single(recent.GetHighImportanceMessages()).Id);
            Assert.Contains("Study tip", all.GetHtmlContent(true));
        }

        [Fact]
        public void UpdateByReplaceByPatchAndCancel()
        {
            var data = Device("update@school.example", install: false);
            var pvt = Group.GetById(1);
            var ui = new Ui();
            // The device was made without installed content. Updating group 1 reports at least one
            // progress value strictly between 0 and 100, installs version 2 and brings its files
            // and audio.
            new UpdateTask(UpdateConfig.Default.WithGroup(1).WithUpdateTaskUI(ui)).Start();
            Assert.Equal(TaskStatus.Completed, ui.Last);
            Assert.Contains(ui.Log, e => e.Item1 == TaskStatus.Progress && e.Item3 > 0 && e.Item3 < 100);
            Assert.Equal(2, ContentInstaller.InstalledVersion(pvt));
            Assert.True(File.Exists(Path.Combine(pvt.FilesFolder, "fig12.png")) && Audio.IsAvailable);

            // A second update with no group given finds the content up to date.
            var task = new UpdateTask(UpdateConfig.Default.WithUpdateTaskUI(ui));
            task.Start();
            Assert.True(task.IsUpToDate && ui.Last == TaskStatus.Completed);

            // Going back to version 1 and deleting the files folder makes the next update bring
            // version 2 again. Afterwards only pvt-regs.wav is in the folder.
            TestData.Install(pvt, 1);
            Directory.Delete(pvt.FilesFolder, true);
            task = new UpdateTask(UpdateConfig.Default.WithUpdateTaskUI(ui));
            task.Start();
            Assert.False(task.IsUpToDate);
            Assert.Equal(2, ContentInstaller.InstalledVersion(pvt));
            Assert.Equal(new[] { "pvt-regs.wav" }, Directory.GetFiles(pvt.FilesFolder).Select(Path.GetFileName));

            TestData.Install(pvt, 1);
            task = new UpdateTask(UpdateConfig.Default.WithReplaceDataUpdateType().WithUpdateTaskUI(ui));
            // Cancels on the first status reported, so the replace update ends Cancelled and
            // version 1 stays installed.
            ui.Then = status => task.Cancel();
            task.Start();
            Assert.Equal(TaskStatus.Cancelled, ui.Last);
            Assert.Equal(1, ContentInstaller.InstalledVersion(pvt));

            ui.Then = null;
            // An unreachable server ends the task in Error, with Unreachable as the text of the
            // last status.
            data.Server = Down;
            new UpdateTask(UpdateConfig.Default.WithUpdateTaskUI(ui)).Start();
            Assert.Equal(Tuple.Create(TaskStatus.Error, ApiCloudService.Unreachable), Tuple.Create(ui.Last, ui.Log.Last().Item2));
        }

        [Fact]
        public void ForgedUnlockCodesAreRefusedAndRelockClears()
        {
            Device("unlock@school.example");
            var repository = new Repository();
            var unlock = new UnlockManager(repository);
            TinyIoCContainer.Current.Register(typeof(UnlockManager), unlock);
            // A readable payload that asks for groups 1 and 2 and a site licence. Forged appends a
            // second part of 256 bytes that was not made by signing the payload.
            var payload = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"Groups\":[1,2],\"Site\":true,\"User\":{\"Email\":\"x@y.z\"}}"));
            var forged = payload + "." + Convert.ToBase64String(new byte[256]);
            // None of these strings is accepted, and processing the forged one saves nothing.
            Assert.DoesNotContain(new[] { "", "LOCK", payload, forged, payload + "." + payload }, unlock.IsValidConfetti);
            unlock.ProcessConfetti(forged);
            Assert.Empty(repository.Codes);

            // A forged code already in the repository still unlocks no group, gives no site
            // licence and leaves the user email empty.
            repository.Codes.Add(forged);
            unlock.UpdateConfettiFromServer();
            Assert.False(unlock.IsAtLeastOneGroupUnlocked || unlock.IsCurrentGroupUnlocked || unlock.IsSiteLicense);
            Assert.Empty(Group.GetActivatedIds());
            Assert.Equal("", UnlockManager.User.Email);
            // Relock empties the repository.
            unlock.Relock();
            Assert.Empty(repository.Codes);
        }
    }
}

/*
 * Tests the running program end to end by sending text commands and waiting for output that
 * matches a regular expression. Call waits for the match and returns text that tests scan with
 * Regex; Send does not wait. The areas covered are saving, loading, renaming, copying and deleting
 * sessions locally and in the cloud, features refused while locked, the cloud account flow,
 * unlocking, site licence login, messages, the about, library and demo views, page resources, and
 * exit. Each scenario disposes its RunningProgram through using. Tests also read stored data and
 * settings directly, through DbTableSessionStorage, UserSetting and container services, to confirm
 * what the commands changed.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CommonLibrary.Network;
using GroundSchool.Core;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels.UserDatabase;
using GroundSchool.Core.Extensions;
using GroundSchool.Core.Services;
using Newtonsoft.Json.Linq;
using TinyIoC;
using Xunit;

namespace GroundSchool.Tests.Jobs
{
    public class AccountJobsTests
    {
        /// <summary>
        /// Resolves from the same container the program uses, so it sees the program's current
        /// settings.
        /// </summary>
        static T Get<T>() where T : class => TinyIoCContainer.Current.Resolve<T>();

        /// <summary>Changes the group in TestSelectionView, as a page would, and goes back to the main menu.</summary>
        static void ChangeGroup(RunningProgram p, int groupId)
        {
            p.Call("MenuView_PrepareForTest", "testSelectionView_Initialize");
            p.Call($"Main.GroupChanged {groupId}", "testSelectionView_UpdateTestList");
            p.Call("Main.Close", @"\[close\] TestSelectionView");
        }

        static void Quiz(RunningProgram p)
        {
            // Goes to the test options and starts, waiting until the first quiz renders.
            p.ToTestOptions();
            p.Call("StudyMode.Go", "quizView_RenderQuiz");
        }

        [Fact]
        public async Task SaveASession()
        {
            using (var p = new RunningProgram())
            {
                Quiz(p);
                p.Call("QuizView_Save", "sessionName=Private Pilot Airplane,");
                // The empty-name save is sent without waiting. Only "Mine" ends up stored, so it
                // saves nothing.
                p.Send("SaveSessionView_Save \"\"");
                p.Call("SaveSessionView_Save Mine", @"\[message\].*has been saved");
                var local = new DbTableSessionStorage();
                Assert.Equal("Mine", local.List().Single().Name);
                p.Call("QuizView_Save", "saveSessionView_Initialize");
                // Save location 1 without credentials produces a sign-in message that mentions
                // local-only saving.
                p.Send("SaveSessionView_SaveLocationChanged 1");
                p.Call("SaveSessionView_Save Here", "sign in.*local device only");
                UserSetting.Email = "a@b.example";
                UserSetting.Password = "pass1";
                // Once the credentials are validated, the same cloud save succeeds.
                await Get<IAccountService>().IsAccountValidAsync();
                p.Call("QuizView_Save", "saveSessionView_Initialize");
                p.Send("SaveSessionView_SaveLocationChanged 1");
                p.Call("SaveSessionView_Save Cloud", @"\[message\].*has been saved");
                Assert.Equal("Cloud", (await Get<ISessionService>().GetCloudListAsync()).Value.Single().Name);
                // The cloud save also adds a second local session, but later, so the test polls
                // for up to 5 s.
                Assert.True(SpinWait.SpinUntil(() => local.List().Count == 2, 5000));
            }
        }

        [Fact]
        public void LoadRenameCopyAndDeleteSessions()
        {
            using (var p = new RunningProgram())
            {
                Quiz(p);
                p.Call("QuizView_ShowNextQuiz", "quizId=2");
                p.Call("QuizView_Save", "saveSessionView_Initialize");
                p.Call("SaveSessionView_Save Mine", "has been saved");
                p.Call("QuizView_Menu", "menuView_Initialize");
                ChangeGroup(p, 2);
                // Takes the id of the first local session from the view's JSON.
                var id = Regex.Match(p.Call("MenuView_LoadSavedSession", "localSessions="), "\"Id\":(\\d+)").Groups[1].Value;
                p.Call("LoadSessionView_ShowCredentialsView", "userCredentialsView_Initialize");
                p.Call("UserCredentialsView_Save a@b.example pass1", @"cloudSessions=\[\]");
                // Selecting with last argument 3 puts a copy named Mine in the cloud list under id
                // -1. Last argument 2 copies that cloud session back to the local list with a new
                // id.
                p.Call($"LoadSessionView_SelectSession {id} 1 3", "cloudSessions=.*\"Id\":-1,.*Mine");
                p.Call("LoadSessionView_UpdateSessionName -1 1 Trip", "cloudSessions=.*Trip");
                var copy = Regex.Match(p.Call("LoadSessionView_SelectSession -1 1 2", "localSessions=.*Trip"), "\"Id\":(\\d+),\"GroupId\":1,\"Name\":\"Trip").Groups[1].Value;
                // Last argument 1 on the original local session raises a dialog, and answering 1
                // removes it, leaving only the copy, renamed Home.
                p.Call($"LoadSessionView_SelectSession {id} 1 1", @"\[dialog\].*\[1\] Yes");
                p.Call("answer 1", "localSessions=");
                p.Call($"LoadSessionView_UpdateSessionName {copy} 1 Home", "localSessions=.*Home");
                Assert.Equal("Home", new DbTableSessionStorage().List().Single().Name);
                p.Call("LoadSessionView_SelectSession 99 1 0", "session cannot be found");
                // An unknown id reports that the session can't be found. Loading the copy with
                // last argument 0 resumes at quiz 2, where it was saved.
                p.Call($"LoadSessionView_SelectSession {copy} 1 0", "quizView_RenderQuiz.*quiz=\\{\"Id\":\"2\"");
            }
        }

        /// <summary>
        /// Each refused feature is tried from question selection and must produce the locked
        /// message.
        /// </summary>
        static void Refused(string command, string message)
        {
            using (var p = new RunningProgram())
            {
                p.ToQuestionSelection();
                p.Call(command, @"\[message\] Ground School: " + message + " is available when Ground School is unlocked");
            }
        }

        [Fact]
        public void LookUpQuestions() => Refused("QuestionSelectionView_ShowQuestionLookup", "Question lookup");

        [Fact]
        public void MyQuestions() => Refused("QuestionSelectionView_ShowMyQuestions", "My Questions.*");

        [Fact]
        public async Task CloudAccount()
        {
            using (var p = new RunningProgram())
            {
                // Seeds the server with a favorite for question 103 before the UI logs in, so the
                // later login must bring it into Favorite.
                var api = new ApiCloudService(Get<Reachability>());
                var me = new JObject { ["email"] = "a@b.example", ["password"] = "pass1" };
                await api.PostAsync("cloud/account/login", me);
                me["group"] = "PVT";
                me["records"] = new JArray(new JObject { ["key"] = "favorite:103", ["value"] = "1", ["modified"] = "2030-01-01T00:00:00Z" });
                await api.PostAsync("cloud/sync", me);
                p.Call("MenuView_ShowRaldaviaCloudView", "email=, password=, isLoggedIn=false");
                p.Call("UserCredentialsView_LostPassword", @"\[message\].*unreachable");
                // A malformed address and a short password are both reported in one message.
                p.Call("UserCredentialsView_Save a@b 12", @"\[message\].*valid email address\.<br/>The password");
                p.Call("UserCredentialsView_Save a@b.example wrong", @"\[message\].*Wrong email or password");
                // A failed login leaves no credentials stored.
                Assert.False(StudyStatus.IsCredentialsAvailable);
                p.Call("UserCredentialsView_Save a@b.example pass1", @"\[close\] UserCredentialsView");
                // The accepted password must not appear in the raw database file.
                Assert.DoesNotContain("pass1", File.ReadAllText(Path.Combine(p.DataFolder, "ApplicationData.db")));
                Assert.Equal(new[] { 103 }, Favorite.GetQuestionList().Select(q => q.Id));
                Assert.True(UserSetting.IsCloudLoggedIn);
                ChangeGroup(p, 2);
                // After a group change the view still shows the login, with auto-sync off.
                // Toggling auto-sync turns it on, and logging out clears the email but keeps
                // auto-sync.
                p.Call("MenuView_ShowRaldaviaCloudView", "email=a@b.example, password=pass1, isLoggedIn=true, isAutoSync=false");
                p.Send("UserCredentialsView_AutoSyncChanged");
                p.Call("UserCredentialsView_LogOut", @"\[message\].*logged out");
                Assert.True(UserSetting.IsAutoSync);
                Assert.Equal("", UserSetting.Email);
                p.Call("UserCredentialsView_Save a@b.example pass1", @"\[close\] UserCredentialsView");
                p.Call("MenuView_ShowRaldaviaCloudView", "isLoggedIn=true");
                // Deleting needs a confirmation, then a dialog about the account that needs the
                // agree reply, then a final confirmation.
                p.Call("CloudAccountView_DeleteAccount", @"\[dialog\].*\[1\] Delete Account");
                p.Call("answer 1", @"\[dialog\].*a@b.example.*tick");
                p.Send("agree");
                p.Call("answer 1", @"\[message\].*has been deleted");
                Assert.Equal("", UserSetting.Email);
                me["password"] = "other";
                // A login with a new password succeeding is what shows the old account is gone.
                Assert.True((await api.PostAsync("cloud/account/login", me)).IsSuccess);
            }
        }

        [Fact]
        public void Unlock()
        {
            using (var p = new RunningProgram())
            {
                // The unlock view opens with no group unlocked. An invalid code is rejected,
                // RELOCK is accepted, and buy and helpdesk each open a URL.
                p.Call("MenuView_MenuActionClicked 3", @"unlockView_Initialize\(isAtLeastOneGroupUnlocked=false");
                p.Call("UnlockView_ProcessConfetti ABCD-1234", @"\[message\].*code is not valid");
                p.Call("UnlockView_ProcessConfetti RELOCK", @"\[message\].*Relock of app SUCCESSFUL");
                p.Call("UnlockView_BuyNow", @"\[open\] OpenUrl http://www.vendor-site.example/buy\?gid=1&ud=");
                p.Call("UnlockView_OpenHelpdesk", @"\[open\] OpenUrl http://www.vendor-site.example/helpdesk");
                p.Call("UnlockView_Close", "mainMenu_UpdateAppearence");
            }
        }

        [Fact]
        public void SiteLicenceLogInAndOut()
        {
            using (var p = new RunningProgram())
            {
                // An invalid address is rejected before any request. Valid credentials get a
                // refusal from the licence server.
                p.Call("MenuView_LogIn nobody 1", @"\[message\].*valid email address");
                p.Call("MenuView_LogIn a@b.example pass1", @"\[message\].*licence server refused");
                p.Call("MenuView_LoadSavedSession", "loadSessionView_Initialize");
                // Logging out closes the open load-session view and reopens the menu fullscreen
                // with the site licence logged out.
                p.Call("MenuView_LogOut", @"\[close\] LoadSessionView");
                p.WaitFor(@"\[open\] MenuView fullscreen");
                p.WaitFor("menuView_Initialize.*isSiteLicenseLoggedIn=false");
            }
        }

        [Fact]
        public async Task Messages()
        {
            using (var p = new RunningProgram())
            {
                // Three startup messages appear, told apart by colour, and each needs its own
                // close.
                p.WaitFor("messageView_Initialize.*#006ee7");
                p.WaitFor("messageView_Initialize.*#f5a623");
                p.WaitFor("messageView_Initialize.*#d0021b");
                p.Call("MessageView_Close", @"\[close\] MessageView");
                p.Call("MessageView_Close", @"\[close\] MessageView");
                p.Call("MessageView_Close", @"\[close\] MessageView");
                ChangeGroup(p, 2);
                // After a group change no recent messages remain, yet ShowAllMessages still shows
                // the full message list.
                Assert.Empty((await Get<IMessageService>().GetAllMessagesAsync()).Value.GetRecentMessages());
                p.Call("MenuView_ShowAllMessages", "messageView_Initialize.*#03114d, notificationIcon=MESSAGE_ICON, htmlContent=.*Bring your endorsement");
            }
        }

        [Fact]
        public void AboutLibraryAndDemo()
        {
            using (var p = new RunningProgram())
            {
                // The demo view shows at startup, and closing it turns ShowDemoView off.
                p.WaitFor(@"demoView_Initialize\(DEMO_MODE_TITLE=Demo mode");
                p.Call("DemoView_Close", "mainMenu_UpdateAppearence");
                Assert.False(UserSetting.ShowDemoView);
                p.Call("MenuView_MenuActionClicked 4", @"aboutView_Initialize\(version=[\d.]+, group=\{""Id"":1,.*family=FAA");
                p.Call("MenuView_MenuActionClicked 5", @"aviationLibraryView_Initialize\(documents=\[\{""title"":""Pilot's Handbook");
            }
        }

        [Fact]
        public void PageResources()
        {
            using (var p = new RunningProgram())
            {
                // An unknown key maps to an empty string instead of failing the whole lookup.
                p.Call("GetRalreviaImageUrlsCollection MESSAGE_ICON,NOPE", @"-> \{""MESSAGE_ICON"":""dswebapp:///\S+/Images/MESSAGE_ICON.png"",""NOPE"":""""\}");
                p.Call("GetTextConstantsCollection DEMO_MODE_TITLE,NOPE", @"-> \{""DEMO_MODE_TITLE"":""Demo mode"",""NOPE"":""""\}");
            }
        }

        [Fact]
        public void Exit()
        {
            using (var p = new RunningProgram())
            {
                Quiz(p);
                // Starting a quiz leaves an autosave. Choosing to exit completely ends the program
                // and removes it.
                Assert.True(SessionManager.IsAutosaveExists);
                p.Call("ShowExitDialog", @"\[dialog\].*\[2\] Exit App Completely \[3\] Cancel");
                p.Call("answer 2", @"\[exit\]");
                Assert.True(p.HasEnded);
                Assert.False(SessionManager.IsAutosaveExists);
            }
            using (var p = new RunningProgram())
            {
                // From the menu, Exit ends the program without a dialog.
                p.Send("MenuView_Exit");
                Assert.True(p.HasEnded);
            }
        }
    }
}

using System;
using GroundSchool.Core.DataModels.UserDatabase;
using GroundSchool.Core.Services;
using GroundSchool.Core.StudyProgress;
using Newtonsoft.Json.Linq;

namespace GroundSchool.Core
{
    /// <summary>Score reports shared with the cloud account, which instructors follow on the study-status pages.</summary>
    public static partial class StudyStatus
    {
        const string Portal = "http://www.study-portal.example/studystatus/";

        public static bool IsCredentialsAvailable => SyncCloudService.IsLoggedIn && UserSetting.IsCloudLoggedIn;

        public static string InviteInstructorUrl => Portal + "invite-instructor";

        public static string ManageListOfInstructorsUrl => Portal + "instructors";

        public static string InviteStudentUrl => Portal + "invite-student";

        public static string MyStudyStatusUrl => Portal + "my-status";

        /// <summary>Shares the saved result; throws when the cloud refuses or cannot be reached.</summary>
        public static void ShareResult(long resultId, QuizResult result)
        {
            var shared = ApiCloudService.Default.PostWithAccountAsync("cloud/studystatus/share",
                new JObject { ["result"] = StudyProgressService.Record(result) }).Sync();
            if (shared.IsFailure)
                throw new InvalidOperationException(shared.Error);
            StudyProgressService.MarkShared(resultId, (long)shared.Value["id"]);
        }
    }
}

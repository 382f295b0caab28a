/*
 * Declares the service contracts for account and site-licence sign-in, sign-off checks and text,
 * local and cloud sessions, cloud sync of user data and settings, telemetry, study progress,
 * question languages and messages. Most members are asynchronous and report success or failure
 * through Result or Result<T>. A few, such as IsValidCredentials, CanEnable and SaveResult, run
 * synchronously.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CommonLibrary.Exceptions;
using GroundSchool.Core.Contracts.Data;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.Services;
using GroundSchool.Core.StudyProgress;
using GroundSchool.Core.ViewModels;

namespace GroundSchool.Core.Contracts.Services
{
    public interface IAccountService
    {
        /// <summary>Checks the format only; Error lists every problem, one per line.</summary>
        Result IsValidCredentials(string email, string password);

        /// <summary>Signs in with UserSetting.Email/Password.</summary>
        Task<Result<CloudUser>> IsAccountValidAsync();

        Task<Result> DeleteAccountAsync();
    }

    public interface ISignoffService
    {
        /// <summary>
        /// Returns a Result rather than a bool, so a refusal for the given session can carry its
        /// error.
        /// </summary>
        Result CanEnable(StudySession session);

        string GetSignoffFormattedText(Test test, int score);
    }

    /// <summary>Local sessions have positive ids, cloud sessions negative ones.</summary>
    public interface ISessionService
    {
        /// <summary>
        /// Unlike the other session operations, it returns the id directly rather than wrapped in a
        /// Result.
        /// </summary>
        Task<long> SaveAsync(StudySession session);

        /// <summary>
        /// Both copy operations return the id of the new copy, which by the sign rule is negative
        /// for a cloud copy and positive for a local one.
        /// </summary>
        Task<Result<long>> CopyToCloudAsync(long id);

        Task<Result<long>> CopyToLocalAsync(long id);

        Task<Result> DeleteAsync(long id);

        Task<Result> RenameAsync(long id, string newName);

        Task<Result<StudySession>> LoadAsync(long id);

        Task<List<SessionInfo>> GetLocalListAsync();

        Task<Result<List<SessionInfo>>> GetCloudListAsync();

        bool IsCloudSession(long id);
    }

    public interface ISyncCloudService
    {
        Task<Result> SyncUserDataAsync();
    }

    public interface ITelemetryService
    {
        /// <summary>
        /// A synchronous check, so a caller can decide whether to call SendAsync at all.
        /// </summary>
        bool HasRecords { get; }

        Task<Result> SendAsync();
    }

    public interface IStudyProgressService
    {
        long SaveResult(QuizResult result);

        void ResetAll();

        ProgressSeriesDescriptor GetProgressSeriesDescriptor(string studyMode, int testId);

        List<ProgressPoint> GetStudyProgress(string variant, int testId, int chapterId);

        Task<Result> GetStudyStatusResultsAsync();
    }

    public interface ILanguageService
    {
        bool IsMultiLanguage { get; }

        string[] GetLanguagesForQuestionId(int questionId);
    }

    public interface IMessageService
    {
        Task<Result<IEnumerable<MessageViewModel>>> GetAllMessagesAsync();
    }

    public interface ISettingCloudService
    {
        Task<Result> SendSettingsAsync();
    }

    public interface ISiteLicenseService
    {
        bool IsLoggedIn { get; }

        Task<Result> LogInAsync(string email, string password);

        Task<Result> LogOutAsync();

        /// <summary>Registers this seat of the site licence.</summary>
        Task<Result> RegisterSeatAsync();

        /// <summary>Checks that the site licence is still valid.</summary>
        Task<Result> CheckAsync();
    }
}

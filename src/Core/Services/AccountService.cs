/*
 * Checks sign-in input locally and relays account calls to the cloud server through
 * ApiCloudService, which adds the stored email and password.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CommonLibrary.Exceptions;
using GroundSchool.Core.Contracts.Services;

namespace GroundSchool.Core.Services
{
    public class AccountService : IAccountService
    {
        readonly ApiCloudService api;

        public AccountService(ApiCloudService api)
        {
            this.api = api;
        }

        public Result IsValidCredentials(string email, string password)
        {
            var errors = new List<string>();
            if (!Regex.IsMatch(email?.Trim() ?? "", @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                errors.Add("Please enter a valid email address.");
            if ((password ?? "").Length < 4)
                errors.Add("The password must have at least 4 characters.");
            // With both checks failing, the two messages are joined by a newline.
            return errors.Count == 0 ? Result.Ok() : Result.Fail(string.Join("\n", errors));
        }

        public async Task<Result<CloudUser>> IsAccountValidAsync() =>
            (await api.PostWithAccountAsync("cloud/account/login").ConfigureAwait(false)).Map(user => user.ToObject<CloudUser>());

        public async Task<Result> DeleteAccountAsync() => await api.PostWithAccountAsync("cloud/account/delete").ConfigureAwait(false);
    }
}

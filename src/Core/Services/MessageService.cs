/*
 * Fetches messages with a GET to cloud/messages, without account credentials, and converts the
 * JSON list into view models; failures pass through unchanged.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CommonLibrary.Exceptions;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.ViewModels;

namespace GroundSchool.Core.Services
{
    public class MessageService : IMessageService
    {
        public async Task<Result<IEnumerable<MessageViewModel>>> GetAllMessagesAsync() =>
            (await ApiCloudService.Default.GetAsync("cloud/messages").ConfigureAwait(false)).Map(m => (IEnumerable<MessageViewModel>)m.ToObject<List<MessageViewModel>>());
    }
}

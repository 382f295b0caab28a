/*
 * Filters and renders message view models against the app database's message_viewed table. The
 * importance filters and GetRecentMessages copy their results into lists at call time.
 * MarkMessagesAsViewed records ids so that later GetRecentMessages calls leave those messages out.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.ViewModels;

namespace GroundSchool.Core.Extensions
{
    public static class MessageExtensions
    {
        /// <summary>The messages not viewed yet on this device.</summary>
        public static IEnumerable<MessageViewModel> GetRecentMessages(this IEnumerable<MessageViewModel> messages)
        {
            var viewed = Db.Query(DataManager.AppDb, "SELECT id FROM message_viewed", r => r.Int(0));
            return messages.Where(m => !viewed.Contains(m.Id)).ToList();
        }

        public static IEnumerable<MessageViewModel> GetNormalImportanceMessages(this IEnumerable<MessageViewModel> messages) =>
            messages.Where(m => !m.IsHigh && !m.IsCritical).ToList();

        public static IEnumerable<MessageViewModel> GetHighImportanceMessages(this IEnumerable<MessageViewModel> messages) => messages.Where(m => m.IsHigh).ToList();

        public static IEnumerable<MessageViewModel> GetCriticalImportanceMessages(this IEnumerable<MessageViewModel> messages) =>
            messages.Where(m => m.IsCritical).ToList();

        /// <summary>The messages as HTML; all messages are listed newest first with their dates.</summary>
        public static string GetHtmlContent(this IEnumerable<MessageViewModel> messages, bool isAllMessages) =>
            string.Concat((isAllMessages ? messages.OrderByDescending(m => m.Date) : messages).Select(m =>
                $"<div class=\"message\"><h2>{WebUtility.HtmlEncode(m.Title)}</h2>" +
                (isAllMessages ? $"<p class=\"date\">{m.Date:MMMM d, yyyy}</p>" : "") + m.Body + "</div>"));

        public static void MarkMessagesAsViewed(this IEnumerable<MessageViewModel> messages)
        {
            foreach (var message in messages)
                Db.Execute(DataManager.AppDb, "INSERT OR IGNORE INTO message_viewed(id) VALUES(@p0)", message.Id);
        }
    }
}

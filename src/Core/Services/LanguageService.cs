/*
 * Reports a single language: not multi-language, and every question id gives just "en".
 */
using GroundSchool.Core.Contracts.Services;

namespace GroundSchool.Core.Services
{
    /// <summary>The content has one language, English.</summary>
    public class LanguageService : ILanguageService
    {
        public bool IsMultiLanguage => false;

        public string[] GetLanguagesForQuestionId(int questionId) => new[] { "en" };
    }
}

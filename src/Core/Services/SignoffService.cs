/*
 * Decides whether sign-off mode may be turned on for a session and builds the instructor's
 * certification text. The check collects every unmet condition rather than stopping at the first
 * one. It then returns them as one failure message joined with HTML line breaks. The text embeds
 * the test's abbreviation, today's date and the given score.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonLibrary.Exceptions;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;

namespace GroundSchool.Core.Services
{
    public class SignoffService : ISignoffService
    {
        /// <summary>Sign-off needs a session that covers the whole test.</summary>
        public Result CanEnable(StudySession session)
        {
            var chapters = Chapter.ForTest(session.TestId).Select(c => c.Id);
            var errors = new List<string>();
            // Only chapter-based selection passes. Any chapter of the test missing from ChapterIds
            // fails, while extra ids in ChapterIds are not checked.
            if (session.QuestionSelectionMode != QuestionSelectionMode.Chapters || chapters.Except(session.ChapterIds).Any())
                errors.Add("Select every chapter of the test (by chapter, not by ACS code).");
            if (Stack.Numbers.Except(session.EnabledStacks).Any())
                errors.Add("Turn on every question stack.");
            if (session.OnlyImageRelatedQuestions)
                errors.Add("Turn off the figure filter.");
            return errors.Count == 0 ? Result.Ok()
                : Result.Fail("Sign-off mode needs a simulated test over the whole test:<br/>" + string.Join("<br/>", errors));
        }

        /// <summary>
        /// If test is null, the interpolated name renders as empty text.
        /// </summary>
        public string GetSignoffFormattedText(Test test, int score) =>
            $"<p>I certify that I have reviewed the <b>{test?.FormattedNameAbbreviation}</b> simulated test taken with Ground School " +
            $"on {DateTime.Now:MMMM d, yyyy}, with a score of <b>{score}%</b>, and find the applicant competent to pass the knowledge test.</p>" +
            "<p>Instructor: ______________________ Certificate No.: ______________ Expires: ________</p>";
    }
}

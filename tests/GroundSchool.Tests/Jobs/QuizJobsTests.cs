/*
 * End-to-end tests of quizzes, grading, results, reports, sign-off, printing, the E6B calculator,
 * figures, help and audio. Each test drives a RunningProgram by sending commands the way the pages
 * would, then matches the log lines that follow with regular expressions. The helpers build on one
 * another: Options brings a fresh program to the first test's options, Quiz sets study-mode
 * switches and starts the quiz, and Results answers, grades and opens the result page. Call and
 * WaitFor only search lines logged after the last Send, so a WaitFor with no new Send searches
 * again from the same mark.
 */
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using GroundSchool.Core;
using GroundSchool.Core.DataModels.UserDatabase;
using Xunit;

namespace GroundSchool.Tests.Jobs
{
    /// <summary>
    /// Each test disposes its program in a using block. Dispose then waits until the log has gone
    /// quiet, so the next test can point the data folder elsewhere.
    /// </summary>
    public class QuizJobsTests
    {
        static RunningProgram Options()
        {
            var p = new RunningProgram();
            // No Send has run yet, so the mark is still 0 and this search covers every line logged
            // since start-up, including lines logged during the constructor.
            p.WaitFor("messageView_Initialize.*#d0021b");
            p.ToTestOptions();
            return p;
        }

        /// <summary>A quiz of test 1 (PAR, 14 questions); with ShuffleOptionChanged 1 it asks 101 (C right), 102, ... in order.</summary>
        static RunningProgram Quiz(params string[] options)
        {
            var p = Options();
            foreach (var o in options)
            {
                // Each switch waits for updateAdvancedMode before the next one is sent, so the
                // switches apply one after another; with no options the quiz starts on the
                // defaults.
                p.Call("StudyMode." + o, "updateAdvancedMode");
            }
            // Returning only after RenderQuiz lets callers answer at once.
            p.Call("StudyMode.Go", "RenderQuiz");
            return p;
        }

        /// <summary>Answers C, grades despite the warning on unanswered questions; the result page's call.</summary>
        static string Results(RunningProgram p)
        {
            // Index 2 is answer C (ReviewAQuestion shows index 0 as A and 2 as C). Seeing question
            // Number 2 rendered proves the quiz moved on.
            p.Call("QuizView_QuestionAnswered 2", "RenderQuiz.*\"Number\":2");
            // With 13 of 14 questions unanswered, grading first raises a warning dialog; answer 0
            // goes on to grade, as the GradeSession line with showResultView=true confirms.
            p.Call("QuizView_Grade", @"\[dialog\].*unanswered");
            p.Call("answer 0", @"GradeSession\(showResultView=true");
            // The resultView_Initialize line carries the score, study areas and progress that
            // callers check.
            return p.Call("QuizView_ShowResultView", "resultView_Initialize");
        }

        [Fact]
        public void TakeAQuiz()
        {
            using (var p = Quiz("ShuffleOptionChanged 1", "ShowExplanationImmediatelyChanged"))
            {
                // Under shuffle option 1 the first question is 101 and C is right, so the quiz
                // list shows it solved with answer 2 and correct.
                p.Call("QuizView_QuestionAnswered 2", @"UpdateQuizList\(quiz=.*""QuestionId"":101,""Answer"":2,""IsSolved"":true,""Correct"":true");
                // These four WaitFor calls share the mark set by the answer. They check that each
                // line appears, not the order in which the lines appear.
                p.WaitFor("UpdateExplanation.*A given wing always stalls");
                // A correct answer moves 101 from stack 1 to stack 2, and the assertion below
                // reads that stack from the user database.
                p.WaitFor(@"StackMovement\(prevStackNumber=1, currentStackNumber=2");
                p.WaitFor(@"UpdateFigures\(figures=\[\{""Id"":2,""Name"":""Figure 5""");
                p.WaitFor("RenderQuiz.*Illustration 3.*\"QuestionId\":102");
                Assert.Equal(2, Stack.ForQuestionId(101).StackNumber);
                Assert.True(SessionManager.IsAutosaveExists);
                // Going back shows 101 again with its correct answer still selected.
                p.Call("QuizView_ShowPreviousQuiz", "RenderQuiz.*selected correct.*\"QuestionId\":101");
                p.Call("QuizView_SelectQuiz 5", "RenderQuiz.*\"QuestionId\":105");
                p.Call("QuizView_FavoriteChanged 105", "\"IsFavorite\":true");
                p.Call("QuizView_MarkChanged 105", "\"IsMarked\":true");
                Assert.True(Favorite.IsFavorite(105) && Mark.IsMarked(105));
                // As the log patterns show, key 66 selects answer 1 and key 53 selects answer 4.
                p.Call("key 66", @"SelectAnswerKeyPress\(answerNumber=1");
                p.Call("key 53", @"SelectAnswerKeyPress\(answerNumber=4");
                p.Call("QuizView_IncreaseQuizFontSize", @"UpdateQuizFontSize\(fontSize=15");
                p.Call("QuizView_ScreenModeChanged 1", @"UpdateQuizListMode\(mode=1");
                // Screen mode 1 is accepted but mode 2 is refused with a demo message.
                p.Call("QuizView_ScreenModeChanged 2", @"\[message\].*not available in demo");
                // Leaving the quiz ungraded stops its timer.
                var session = SessionManager.Current;
                p.Call("MenuView_LogOut", "menuView_Initialize");
                // The first sleep lets any timer tick already under way settle. If the timer still
                // ran, the two readings taken 1.2 seconds apart would differ.
                Thread.Sleep(1200);
                var seconds = session.ElapsedSeconds;
                Thread.Sleep(1200);
                Assert.Equal(seconds, session.ElapsedSeconds);
            }
        }

        [Fact]
        public void ReviewAQuestion()
        {
            // Only shuffling is set here, so answering opens the question review view, whose line
            // carries the verdict, content and font size.
            using (var p = Quiz("ShuffleOptionChanged 1"))
            {
                var review = p.Call("QuizView_QuestionAnswered 2", "questionReviewView_Initialize");
                Assert.Contains("isCorrect=true, content=<div class=\"question\">The angle of attack", review);
                Assert.Contains("Your answer: C, correct.</p><p>Correct answer: C. remain the same", review);
                Assert.Contains("fontSize=14", review);
                p.Call("QuestionReviewView_InscreaseFontSize", @"UpdateFontSize\(fontSize=15");
                p.Call("QuestionReviewView_InscreaseWidth", @"UpdateWidth\(width=950");
                // Key 39 moves on to question 102 and closes the review.
                p.Call("key 39", "RenderQuiz.*\"QuestionId\":102");
                p.WaitFor(@"\[close\] QuestionReviewView");
                // The review reopens at the width of 950 set above, and the font size of 15 holds
                // too, so both settings carry across questions.
                p.Call("QuizView_QuestionAnswered 0", @"\[open\] QuestionReviewView 950x700");
                Assert.Contains("fontSize=15", p.WaitFor("questionReviewView_Initialize.*Your answer: A, incorrect"));
                // Key 37 in the review is handed to quiz navigation with direction=1, which closes
                // the review again.
                p.Call("key 37", @"QuestionReviewView <- quizView_QuizNavigation\(direction=1");
                p.WaitFor(@"\[close\] QuestionReviewView");
                // ShowQuestionReview reopens the review for the question just answered wrongly
                // with A.
                p.Call("QuizView_ShowQuestionReview", "questionReviewView_Initialize.*isCorrect=false");
            }
        }

        [Fact]
        public void GradeAndSeeResults()
        {
            using (var p = Quiz("StudyModeChanged 1", "ShuffleOptionChanged 1"))
            {
                var r = Results(p);
                // One correct answer of 14 is about 7.1 percent, shown as a score of 7, which
                // fails.
                Assert.Contains("\"Score\":7,\"CorrectCount\":1,\"TotalCount\":14,\"IsPassed\":false", r);
                Assert.Contains("description=<p><b>Failed</b>: 1 of 14", r);
                Assert.Contains("studyAreas=[{\"Id\":1,\"Code\":\"1\",\"Name\":\"Aerodynamics and Airplane Systems\",\"Correct\":1,\"Total\":5", r);
                Assert.Contains("{\"Code\":\"PLT495\",\"Description\":\"Recall weather - thunderstorms and fog\",\"Missed\":2}", r);
                // The pattern [^\]]* keeps the match inside the first array, so progressResult
                // must hold a score of 7 as its closing entry.
                Assert.Matches("progressResult=\\[\\{[^\\]]*\"Score\":7}]", r);
                // A score of 20 agrees with 1 correct of the 5 questions in area 1, as the
                // studyAreas line above shows.
                p.Call("ResultView_ProgressVariantChanged SINGLECHAPTER 1", "UpdateProgressChart.*\"Score\":20}]");
                p.Call("ResultView_ResetProgress", @"\[dialog\].*The saved results of every test of this group are deleted; your question stacks stay");
                // Confirming the reset empties the progress chart.
                p.Call("answer 0", @"UpdateProgressChart\(progressResult=\[]");
                // Reviewing incorrect answers starts at 102, because 101 was the only correct
                // answer.
                p.Call("ResultView_ReviewIncorrect", "RenderQuiz.*\"Number\":1,\"QuestionId\":102");
            }
        }

        [Fact]
        public void ReportScoreAndStudyStatus()
        {
            using (var p = Quiz("StudyModeChanged 1", "ShuffleOptionChanged 1"))
            {
                Results(p);
                // This WaitFor uses the mark set when the result view was shown, so the Report
                // Score dialog is found among the lines that followed.
                p.WaitFor(@"\[dialog\] Report Score");
                p.Call("answer 1", @"\[answer\] 1");
                // Sending a report is refused until cloud credentials are saved; saving them
                // closes the credentials view, and the second send reports isResultShared=true.
                p.Call("ResultView_SendReport", @"\[message\].*log in to your cloud account first");
                p.Call("ResultView_ShowCloudCredentialsView", "userCredentialsView_Initialize");
                p.Call("UserCredentialsView_Save a@b.example pass", @"\[close\] UserCredentialsView");
                p.Call("ResultView_SendReport", @"UpdateShareResult\(isResultShared=true");
                p.WaitFor(@"\[message\].*score has been reported");
                p.Call("ResultView_ResetProgress", @"\[dialog\].*Reset");
                p.Call("answer 0", @"UpdateProgressChart\(progressResult=\[]");
                // After the local reset emptied the chart, loading study status results brings
                // back a score of 7, the score reported above.
                p.Call("ResultView_LoadStudyStatusResults", "UpdateProgressChart.*\"Score\":7}]");
                p.Call("ResultView_ShowStudyStatus MY_STUDY_STATUS", @"\[open\] Browser http://www.study-portal.example/studystatus/my-status");
            }
        }

        [Fact]
        public void InstructorSignoff()
        {
            using (var p = Options())
            {
                // Options starts with all five stacks on. On the first pass StackOnOff 5 turns
                // stack 5 off, and sign-off is refused. On the second pass it turns stack 5 back
                // on, and sign-off is accepted.
                for (var i = 0; i < 2; i++)
                {
                    // The pattern ends at "Init", so it matches any line that begins with
                    // questionSelectionView_Init, such as questionSelectionView_Initialize.
                    p.Call("StudyMode.Back", "questionSelectionView_Init");
                    p.Call("QuestionSelectionView_StackOnOff 5", "UpdateChapterList");
                    p.Call("QuestionSelectionView_Next", "testOptionsView_Init");
                    p.Call("StudyMode.EnableSignoffMode", i == 0 ? @"\[message\].*Turn on every question stack" : @"\[message\] .*Signoff mode is on");
                }
                p.Call("StudyMode.Go", "RenderQuiz");
                var r = Results(p);
                Assert.Contains("isSignoffEnabled=true", r);
                // The lazy .*? takes the first Score after testLabel, which the sign-off text must
                // repeat as a percentage.
                var score = Regex.Match(r, "testLabel=.*?\"Score\":(\\d+)").Groups[1].Value;
                var text = p.Call("ResultView_ShowSignoffView", "signoffView_Initialize");
                Assert.Contains("<b>Private Pilot Airplane (PAR)</b> simulated test", text);
                Assert.Contains($"score of <b>{score}%</b>", text);
            }
        }

        [Fact]
        public void Print()
        {
            using (var p = new RunningProgram())
            {
                // A session by ACS codes, all of them: the same 14 questions.
                p.WaitFor("messageView_Initialize.*#d0021b");
                p.ToQuestionSelection();
                p.Call("QuestionSelectionView_SelectionModeChanged 1", "UpdateStacks");
                // Selecting all eight ACS codes still puts 14 questions in stack 1, so the quiz
                // matches the other tests; study areas then come out as ACS codes.
                p.Call("QuestionSelectionView_AcsCodeChanged 1,2,3,4,5,6,7,8", "UpdateStacks.*\"1\":14,");
                p.Call("QuestionSelectionView_Next", "testOptionsView_Initialize");
                p.Call("StudyMode.StudyModeChanged 1", "updateAdvancedMode");
                p.Call("StudyMode.ShuffleOptionChanged 1", "updateAdvancedMode");
                p.Call("StudyMode.Go", "RenderQuiz");
                Assert.Contains("studyAreas=[{\"Id\":1,\"Code\":\"PA.I.B.K1\"", Results(p));
                p.Call("ResultView_Print", @"printView_Initialize.*selectedTab=2");
                // Printing logs a line that opens a browser on a file path; this helper takes the
                // text after "Browser " as that path and reads the file.
                string Printed() => File.ReadAllText(Regex.Match(p.Call("PrintView_PrintToBrowser", @"\[open\] Browser"), "Browser (.+)").Groups[1].Value);
                var results = Printed();
                Assert.Contains("score 7%</p>", results);
                Assert.Contains("<th>ACS code</th>", results);
                Assert.Contains("<td>PA.VII.B.K1</td><td>Aerodynamics of stalls</td><td>1</td><td>2</td>", results);
                // Tab and figure changes are sent without waiting; the next Call sends its own
                // command and sets a new mark.
                p.Send("PrintView_TabChanged 1");
                p.Call("PrintView_PrintToBrowser", @"\[message\].*Select at least one figure");
                // Figure 4 is Figure 12 (see FiguresAndHelp), so only fig12.png is printed and
                // fig5.png is not.
                p.Send("PrintView_FigureSelectionChanged 4");
                var figures = Printed();
                Assert.Contains("fig12.png", figures);
                Assert.DoesNotContain("fig5.png", figures);
                p.Send("PrintView_TabChanged 0");
                Assert.Contains("<b>1.</b> The angle of attack at which an airplane wing stalls will", Printed());
            }
        }

        [Fact]
        public void E6bCalculator()
        {
            using (var p = Quiz())
            {
                p.Call("QuizView_ShowE6bCalculator", @"\[open\] E6bCalculatorView");
                // Each row is variant|inputs|expected result tail. For "7|5000,77|result=7400",
                // variant 7 is chosen, fields 0 and 1 get 5000 and 77, and the UpdateResult line
                // must end with result=7400).
                foreach (var row in new[]
                {
                    "0|97.98,100,360,348.46|result=20", "1|97.98,100,360,348.46|result=270",
                    "2|20,270,100,360|result_0=348.5, result_1=98, result_2=-11.5", "3|20,360,100,90|result_0=101.3, result_1=102, result_2=11.3",
                    "4|40,0,0,-74,0,0|result=-12.2", "5|52,31,0,13,24,0|result=5.2", "6|61,13,0,149,54,0|result=14.2",
                    "7|5000,77|result=7400", "8|0,15|result_0=-19.4, result_1=-29", "9|77,50|result_0=56.9, result_1=14",
                    "10|90,60|result_0=99.7, result_1=38", "11|100|result=212", "12|-40|result=-40", "13|29.92|result=1013.2 Millibars",
                    "14|68,50|result=52.5", "15|100|result=115.1", "16|115.1|result=100", "17|360,30,20|result_0=10, result_1=17.3",
                    "18|150,10000|result=174.6"
                })
                {
                    var c = row.Split('|');
                    p.Send("E6bCalculatorView_CalculatorVariantChanged " + c[0]);
                    var i = 0;
                    foreach (var value in c[1].Split(','))
                    {
                        // The field index counts up from 0 in the order of the comma-separated
                        // inputs.
                        p.Send($"E6bCalculatorView_TextChanged {i++} {value}");
                    }
                    // The expected text plus ")" must close the logged UpdateResult line.
                    Assert.EndsWith(c[2] + ")", p.Call("E6bCalculatorView_Calculate", "UpdateResult"));
                }
                p.Send("E6bCalculatorView_Clear");
                Assert.EndsWith("result=0)", p.Call("E6bCalculatorView_Calculate", "UpdateResult"));
                // "15O" does not parse as a number, and calculating then gives result=0 rather
                // than a failure.
                p.Send("E6bCalculatorView_TextChanged 0 15O");
                p.Send("E6bCalculatorView_TextChanged 1 10000");
                Assert.EndsWith("result=0)", p.Call("E6bCalculatorView_Calculate", "UpdateResult"));
            }
        }

        [Fact]
        public void FiguresAndHelp()
        {
            using (var p = Quiz())
            {
                var figure = p.Call("QuizView_ShowFigureView 4", "figureView_Initialize");
                Assert.Contains("{\"Id\":4,\"Name\":\"Figure 12\",\"Url\":\"dswebapp://", figure);
                Assert.True(File.Exists(Regex.Match(figure, "dswebapp://(/[^\"]+)").Groups[1].Value));
                p.Call("FigureView_Close", @"\[close\] FigureView");
                p.Call("QuizView_FigureItemClicked 2", @"UpdateFigures\(figures=\[\{""Id"":2,""Name"":""Figure 5""");
                p.Call("QuizView_ShowStackHelp", @"helpView_Initialize\(title=Question stacks, text=Every question sits in one of five stacks");
                p.Call("HelpView_Close", @"\[close\] HelpView");
            }
        }

        [Fact]
        public void BuyAudioAndLearningByListening()
        {
            using (var p = Options())
            {
                p.Call("StudyMode.LearningByListeningChanged", "updateAdvancedMode");
                // With learning by listening on and no audio bought, Go opens the buy-audio view
                // instead of the quiz.
                p.Call("StudyMode.Go", @"buyAudioView_Initialize\(group=\{""Id"":1,.*isAudioPurchased=false");
                p.Call("BuyAudioView_Close", @"testOptionsView_ViewUpdated\(isAudioPurchased=false");
                // Recording the purchase directly through the billing service lets the second Go
                // open the full-screen listening page.
                Billing.BillingService.RecordTestPurchase("audio-PVT");
                p.Call("StudyMode.Go", @"\[open\] QuizView fullscreen .*/LearningByListening.html");
                p.WaitFor(@"learningByListening_Initialize\(autoAdvanceMode=true");
                // Substring(13) drops the 13 characters of "[sound] play " and leaves the path of
                // the played file.
                Assert.True(File.Exists(p.WaitFor(@"\[sound\] play .*/PVT/files/pvt-\w+\.wav").Substring(13)));
                p.WaitFor(@"quizView_PlaybackStopped\(\)");
                // In auto-advance mode, the quiz moves to question 2 after playback stops.
                p.WaitFor("RenderQuiz.*\"Number\":2");
                p.Call("QuizView_Menu", @"\[sound\] stop");
                p.WaitFor(@"\[open\] MenuView");
                p.Call("MenuView_ShowUpdateView", @"\[dialog\]");
                p.Call("answer 0", "answer");
                // Group 2's audio is not bought either, so buying it opens the buy-audio view for
                // group 2.
                p.Call("GroupView_BuyAudioGroup 2", @"buyAudioView_Initialize\(group=\{""Id"":2,.*isAudioPurchased=false");
            }
        }
    }
}

/*
 * Moves groups of questions between study stacks using options the page reports one change at a
 * time. Load captures the session and the chapters that contain questions. The change handlers
 * record each selection in fields, while the auto-move toggles write straight to the session
 * object. Ok picks the source questions, moves them, notifies the receiver and closes.
 */
using System.Linq;
using DSWebAppFramework.Common;
using GroundSchool.Core;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;
using GroundSchool.Core.QuestionFilter;
using CommonLibrary.Extensions;
using TinyIoC;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.Unlock;
using GroundSchool.Core.Ralrevia;

namespace GroundSchool.Views
{
    internal class StackOptionsView : DSView
    {
        // *** PARAMS ***

        private StudySession session;
        /// <summary>
        /// Flipped on every change event rather than set, so it matches the checkbox only if each
        /// click sends exactly one event; it starts false.
        /// </summary>
        private bool changeStackOfSeveralQuestions;
        private MoveFromVariant moveFromVariant;
        private int chapterId;
        /// <summary>
        /// Both stack numbers stay 1 until the page reports a change.
        /// </summary>
        private int fromStackNumber = 1;
        private int toStackNumber = 1;
        private MoveToVariant moveToVariant;
        /// <summary>
        /// Optional receiver that Ok notifies after any move, including when no question was moved.
        /// </summary>
        private IStacksUpdatedReceiver stacksUpdatedReceiver;

        // *** SITE LICENSE ***

        ISiteLicenseService siteLicenseService;

        // *** PUBLIC PROPERTIES ***

        public IStacksUpdatedReceiver StacksUpdatedReceiver
        {
            set
            {
                stacksUpdatedReceiver = value;
            }
        }


        // *** PUBLIC METHODS ***

        public StackOptionsView(IDSWindowController viewManager) : base(viewManager)
        {
            siteLicenseService = TinyIoCContainer.Current.Resolve<ISiteLicenseService>();
        }


        // *** EVENT HANLDERS ***

        public void StackOptionsView_Loaded()
        {
            session = SessionManager.Current;
            var chapters = Chapter.ChaptersContainingQuestions();
            // Preselects the first chapter that has questions so the Chapter source has an id even
            // if the user never changes the chapter choice.
            chapterId = chapters.First().Id;
            DSCallConfig.SetMethod("stackOptionsView_Initialize")
                        .AddParam("session", session.ToJson())
                        .AddParam("chapters", chapters.ToJson())
                        .AddParam("QUESTION_STACKS_HELP_TEXT", RalreviaHelper.TextConstants.QUESTION_STACKS_HELP_TEXT)
                        .Run(this);
        }

        public void StackOptionsView_AutoMoveInTestModeChanged()
        {
            // Flips the flag on the session captured at load, the same way each auto-move toggle
            // below does.
            session.AutoStackMoveTest = !session.AutoStackMoveTest;
        }

        public void StackOptionsView_AutoMoveInLearningModeChanged()
        {
            session.AutoStackMoveLearning = !session.AutoStackMoveLearning;
        }

        public void StackOptionsView_StackOfSeveralChanged()
        {
            changeStackOfSeveralQuestions = !changeStackOfSeveralQuestions;
        }

        public void StackOptionsView_FromStackChanged(int variant)
        {
            moveFromVariant = (MoveFromVariant)variant;
        }

        public void StackOptionsView_ToStackChanged(int variant)
        {
            moveToVariant = (MoveToVariant)variant;
        }

        public void StackOptionsView_ChapterChanged(int chapterId)
        {
            this.chapterId = chapterId;
        }

        public void StackOptionsView_FromStackNumberChanged(int fromStackNumber)
        {
            this.fromStackNumber = fromStackNumber;
        }

        public void StackOptionsView_ToStackNumberChanged(int toStackNumber)
        {
            this.toStackNumber = toStackNumber;
        }

        public void StackOptionsView_Ok()
        {
            Question[] questions = new Question[0];

            // With moving several questions turned off the list stays empty, so nothing moves, yet
            // the receiver is still notified and the view closes.
            if (changeStackOfSeveralQuestions)
            {
                // The source is one chapter by id, the chapters selected in the menu through their
                // criteria, or the questions currently in stack fromStackNumber.
                switch (moveFromVariant)
                {
                    case MoveFromVariant.Chapter:
                        questions = Question.Filter(new ChaptersCriteria(chapterId));
                        break;
                    case MoveFromVariant.SelectedChaptersInMenu:
                        questions = Question.Filter(CriteriesHelper.GetCriteriaListForSelectedOptions());
                        break;
                    case MoveFromVariant.StackX:
                        questions = Stack.QuestionsFor(fromStackNumber).ToArray();
                        break;
                }
            }

            int[] questionIds = questions.Select(x => x.Id).ToArray();

            // StackX sends every id to stack toStackNumber through Populate; the one-higher and
            // one-lower choices pass the ids to MoveHigher or MoveLower.
            if (questionIds != null && questionIds.Length > 0)
            {
                switch (moveToVariant)
                {
                    case MoveToVariant.StackX:
                        Stack.Populate(questionIds, toStackNumber);
                        break;
                    case MoveToVariant.StackOneHigher:
                        Stack.MoveHigher(questionIds);
                        break;
                    case MoveToVariant.StackOneLower:
                        Stack.MoveLower(questionIds);
                        break;
                }
            }

            // Null-conditional, so a view opened without a receiver still closes normally.
            stacksUpdatedReceiver?.StacksUpdated();
            Close();
        }

        public void StackOptionsView_Cancel()
        {
            Close();
        }


        // *** MENU EVENT HANLDERS ***

        public void MenuView_ShowUnlockView()
        {
            new UnlockView(GSWindow.ViewManager).ShowModal(1024, 768);
        }

        public async void MenuView_LogOut()
        {
            // This view closes before the logout is awaited; the menu opens full screen once
            // logout completes.
            Close();
            ShowProgressDialog();
            await siteLicenseService.LogOutAsync();
            HideProgressDialog();

            new MenuView(GSWindow.ViewManager).ShowFullscreen();
        }
    }
}

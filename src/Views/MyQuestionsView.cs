/*
 * Manages the user's favorite questions: load fetches the list from Favorite and sends it to the
 * page, and the page then reports selection toggles. The view can remove the selected favorites or
 * start a quiz with them. The selection is kept here as a list of question ids, and the result
 * buttons are reported active only while it is non-empty.
 */
using System.Collections.Generic;
using System.Linq;
using CommonLibrary.Extensions;
using DSWebAppFramework.Common;
using DSWebAppFramework.Win.Controllers;
using GroundSchool.Core;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;
using TinyIoC;

namespace GroundSchool.Views
{
    public class MyQuestionsView : DSView
    {
        private Question[] questions;
        private List<int> selectedIds;
        private StudySession session;

        private readonly ISiteLicenseService siteLicenseService;

        public MyQuestionsView(IDSWindowController viewManager) : base(viewManager)
        {
            siteLicenseService = TinyIoCContainer.Current.Resolve<ISiteLicenseService>();
        }

        /// <summary>
        /// selectedIds is created here, so the selection handlers below expect this to have run
        /// first.
        /// </summary>
        public void MyQuestionsView_Loaded()
        {
            selectedIds = new List<int>();

            session = SessionManager.Current;
            questions = Favorite.GetQuestionList();

            DSCallConfig
                .SetMethod("myQuestionsView_Initialize")
                .AddParam("questions", questions.ToJson())
                .Run(this);
        }

        private void UpdateQuestionList()
        {
            questions = Favorite.GetQuestionList();

            DSCallConfig
                .SetMethod("myQuestionsView_UpdateQuestionList")
                .AddParam("questions", questions.ToJson())
                .Run(this);
        }

        private void UpdateResultButtons()
        {
            DSCallConfig
                .SetMethod("myQuestionsView_UpdateResultButtons")
                .AddParam("active", selectedIds.Count > 0)
                .Run(this);
        }

        /// <summary>
        /// Toggles one id: a selected question is deselected and any other is added.
        /// </summary>
        public void MyQuestionsView_QuestionSelectionChanged(int questionId)
        {
            if (selectedIds.Contains(questionId))
            {
                selectedIds.Remove(questionId);
            }
            else
            {
                selectedIds.Add(questionId);
            }

            UpdateResultButtons();
        }

        public void MyQuestionsView_SelectAll()
        {
            if (questions == null) { return; }
            if (questions.Length == 0) { return; }

            // Replaces the selection with every listed question id; an empty or missing list
            // leaves the selection as it is.
            selectedIds = questions.Select(x => x.Id).ToList();
            UpdateResultButtons();
        }

        public void MyQuestionsView_SelectNone()
        {
            selectedIds.Clear();
            UpdateResultButtons();
        }

        /// <summary>
        /// After removal the selection is cleared before the list is reloaded, so no selected id
        /// refers to a question that was just removed.
        /// </summary>
        public void MyQuestionsView_RemoveSelected()
        {
            if (selectedIds.Count == 0) { return; }

            Favorite.Remove(selectedIds.ToArray());

            selectedIds.Clear();

            UpdateResultButtons();
            UpdateQuestionList();
        }

        public void MyQuestionsView_ViewSelected()
        {
            if (selectedIds.Count == 0) { return; }

            // The selected questions replace the current session's questions before this view
            // closes and the quiz opens fullscreen.
            SessionManager.Current.Questions =
                Question.GetList(selectedIds.ToArray());

            Close();

            new QuizView(GSWindow.ViewManager).ShowFullscreen();
        }

        public void MyQuestionsView_Close()
        {
            Close();

            new QuestionSelectionView(GSWindow.ViewManager).ShowModal(1024, 768);
        }

        public void MenuView_ShowUnlockView()
        {
            new UnlockView(GSWindow.ViewManager).ShowModal(1024, 768);
        }

        /// <summary>
        /// Closes this view first, then logs out and shows a fresh fullscreen menu.
        /// </summary>
        public async void MenuView_LogOut()
        {
            Close();
            ShowProgressDialog("Please wait...");
            await siteLicenseService.LogOutAsync();
            HideProgressDialog();
            new MenuView(GSWindow.ViewManager).ShowFullscreen();
        }
    }
}

/*
 * Backs a question-search screen: the page calls the public QuestionLookupView_* methods, and
 * results go back through DSCallConfig script calls. Filter handlers only store criteria in
 * fields. Nothing is queried until QuestionLookupView_Search passes all of them to LookupService
 * in the background and pushes the found questions back. Selection handlers toggle ids in
 * selectedIds and resend whether the view-results button is active. QuestionLookupView_Loaded must
 * run first, because it creates the two lists that the other handlers clear and add to.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using CommonLibrary;
using CommonLibrary.Extensions;
using CommonLibrary.Thread;
using DSWebAppFramework.Common;

using GroundSchool.Core;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;
using GroundSchool.Core.Ralrevia;
using TinyIoC;

#endregion

namespace GroundSchool.Views
{
  public class QuestionLookupView : DSView
  {
    #region Data

    private int studyAreaId;
    /// <summary>
    /// Holds the codes passed to the search. The learning-code, ACS-code and typed-codes handlers
    /// each clear it first, so whichever of them ran last decides the codes.
    /// </summary>
    private List<string> learningCodeList;
    private string containingText;
    private string faaQuestionId;
    /// <summary>
    /// Zero means no checkride id was given, and it is also left at zero when the typed text is not
    /// a whole number.
    /// </summary>
    private int checkrideQuestionId;
    private Question[] questions;
    /// <summary>
    /// Ids ticked by the user, in the order they were ticked; QuestionLookupView_ViewResults hands
    /// them to Question.GetList.
    /// </summary>
    private List<int> selectedIds;
    private ISiteLicenseService siteLicenseService;

    /// <summary>
    /// Values match by position the inputId the page sends: 0 is containing text, 1 is the FAA id
    /// and 2 is the checkride id.
    /// </summary>
    private enum LookupTextInput
    {
      ContainingText,
      FaaQuestionId,
      CheckrideQuestionId,
    }
    
    #endregion
    
    public QuestionLookupView(IDSWindowController viewManager) : base(viewManager)
    {
      siteLicenseService = TinyIoCContainer.Current.Resolve<ISiteLicenseService>();
    }

    #region Functions

    public void QuestionLookupView_Loaded()
    {
      learningCodeList = new List<string>();
      selectedIds = new List<int>();
      
      DSCallConfig.SetMethod("questionLookupView_Initialize")
        .AddParam("chapters", Chapter.ChaptersContainingQuestions().ToJson())
        .AddParam("learningCodes", SubjectMatterCode.GetAvailableList().ToJson())
        .AddParam("acsCodes", AcsCode.GetAvailableList().ToJson())
        .AddParam("classificationCodeName", RalreviaHelper.TextConstants.CLASSIFICATION_CODE_NAME)
        .AddParam("family", Setting.FamilyName)
        .Run(this);
    }

    private void UpdateQuestionList()
    {
      DSCallConfig.SetMethod("questionLookupView_UpdateQuestionList")
        .AddParam("questions", questions.ToJson())
        .Run(this);
    }

    private void UpdateViewResultButton()
    {
      DSCallConfig.SetMethod("questionLookupView_UpdateViewResultButton")
        .AddParam("active", selectedIds.Count > 0)
        .Run(this);
    }

    public void QuestionLookupView_StudyAreaChanged(int studyAreaId)
    {
      this.studyAreaId = studyAreaId;
    }

    public void QuestionLookupView_ResetSearchCriteria()
    {
      // Reset returns every filter to its empty value and sends the same initialize payload as on
      // load, so the page rebuilds its lists.
      studyAreaId = 0;
      learningCodeList.Clear();
      containingText = null;
      faaQuestionId = null;
      checkrideQuestionId = 0;
      questions = new Question[0];
      selectedIds.Clear();
      
      DSCallConfig.SetMethod("questionLookupView_Initialize")
        .AddParam("chapters", Chapter.ChaptersContainingQuestions().ToJson())
        .AddParam("learningCodes", SubjectMatterCode.GetAvailableList().ToJson())
        .AddParam("acsCodes", AcsCode.GetAvailableList().ToJson())
        .AddParam("classificationCodeName", RalreviaHelper.TextConstants.CLASSIFICATION_CODE_NAME)
        .AddParam("family", Setting.FamilyName)
        .Run(this);
      
      UpdateViewResultButton();
    }

    public void QuestionLookupView_LearningCodeChanged(int learningCodeId)
    {
      learningCodeList.Clear();
      
      // Id 0 stands for no selection and leaves the list empty.
      if (learningCodeId != 0)
      {
        var lc = SubjectMatterCode.GetById(learningCodeId);
        learningCodeList.Add(lc.Code);        
      }
    }

    public void QuestionLookupView_AcsCodeChanged(int acsCodeId)
    {
      learningCodeList.Clear();
      
      if (acsCodeId != 0)
      {
        var ac = AcsCode.GetById(acsCodeId);
        learningCodeList.Add(ac.Code);
      }
    }

    public void QuestionLookupView_LearningCodesChanged(string codes)
    {
      learningCodeList.Clear();
      // Example: "A1; B2;;" splits into "A1", " B2", "", "", and trimming then dropping empty
      // entries leaves A1 and B2.
      var split = codes.Split(';');
      learningCodeList.AddRange(split.Select(c => c.Trim()).Where(c => c.Length > 0));
    }

    public void QuestionLookupView_LookupTextChanged(int inputId, string text)
    {
      // An inputId outside 0..2 matches no case and is ignored.
      switch ((LookupTextInput) inputId)
      {
        case LookupTextInput.ContainingText:
          containingText = text;
          break;
        case LookupTextInput.FaaQuestionId:
          faaQuestionId = text;
          break;
        case LookupTextInput.CheckrideQuestionId:
          // TryParse writes 0 when the text does not parse, so "12a" gives 0.
          int.TryParse(text, out checkrideQuestionId);
          break;
      }
    }
    
    public void QuestionLookupView_ShowEnterCodesHelp()
    {
      var helpView = new HelpView(GSWindow.ViewManager)
      {
        HelpTitle = "",
        HelpText = RalreviaHelper.TextConstants.CLASSIFICATION_CODE_HELP_TEXT
      };
      helpView.ShowModal(1024, 768);
    }

    public void QuestionLookupView_Search()
    {
      // The lookup runs off the calling thread with the progress dialog shown around it, and
      // questions is replaced only once the lookup returns.
      DSThread.RunInBackground(() =>
      {
        ShowProgressDialog("Please wait...");
        questions = LookupService.GetQuestionListForCriteria(studyAreaId, learningCodeList,
          containingText, faaQuestionId, checkrideQuestionId);
        UpdateQuestionList();
        HideProgressDialog();
      });
    }

    public void QuestionLookupView_QuestionSelectionChanged(int questionId)
    {
      // Each call toggles one id, so a second call with the same id removes it again.
      if (selectedIds.Contains(questionId))
      {
        selectedIds.Remove(questionId);
      }
      else
      {
        selectedIds.Add(questionId);        
      }
      
      UpdateViewResultButton();
    }

    public void QuestionLookupView_ViewResults()
    {
      SessionManager.Current.Questions = Question.GetList(selectedIds.ToArray());

      // An empty result keeps this view open; otherwise the chosen questions stay in the session
      // while this view closes and the quiz view opens fullscreen.
      if (SessionManager.Current.Questions.Length > 0)
      {
        Close();
        var quizView = new QuizView(GSWindow.ViewManager);
        quizView.ShowFullscreen();
      }
    }

    public void QuestionLookupView_SelectAll()
    {
      if (questions != null && questions.Length > 0)
      {
        // Replaces the whole selection with every listed question, dropping ids picked from
        // earlier searches.
        selectedIds = questions.Select(x => x.Id).ToList();
        UpdateViewResultButton();
      }
    }

    public void QuestionLookupView_SelectNone()
    {
      selectedIds.Clear();
      UpdateViewResultButton();
    }

    public void QuestionLookupView_Close()
    {
      Close();
      // Closing returns to the question selection screen as a 1024x768 modal.
      var selectionView = new QuestionSelectionView(GSWindow.ViewManager);
      selectionView.ShowModal(1024, 768);
    }

    public void MenuView_ShowUnlockView()
    {
      var unlockView = new UnlockView(GSWindow.ViewManager);
      unlockView.ShowModal(1024, 768);
    }

    public async void MenuView_LogOut()
    {
      // The view closes before the logout is awaited, and the menu appears only after LogOutAsync
      // completes.
      Close();
      ShowProgressDialog("Please wait...");
      await siteLicenseService.LogOutAsync();
      HideProgressDialog();
      var menuView = new MenuView(GSWindow.ViewManager);
      menuView.ShowFullscreen();
    }

    #endregion
  }
}

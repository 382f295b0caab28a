/*
 * Backs the review screen for one quiz question. On load it sends the page the session, whether
 * the answer was right, the review content and the user's display preferences. Handlers change
 * those preferences in UserSetting and echo each new value to the page. The navigating flag stops
 * close and back-navigation from running twice while one is under way, and CloseReceiver lets the
 * opener react before this view closes. Quiz must be assigned before the view loads, because
 * Loaded reads from it.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using DSWebAppFramework.Common;
using DSWebAppFramework.Win;
using GroundSchool.Core;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.DataModels.UserDatabase;
using TinyIoC;

namespace GroundSchool.Views
{
  public class QuestionReviewView : DSView
  {
    public Quiz quiz;
    
    /// <summary>
    /// Invoked, when set, before this view closes through either the close path or the
    /// return-to-previous path.
    /// </summary>
    public Action CloseReceiver;

    private ISiteLicenseService siteLicenseService;
    /// <summary>
    /// True while a close or return is under way, and set back to false only after Close has run.
    /// </summary>
    private bool navigating;
    
    public Quiz Quiz
    {
      set { this.quiz = value; }
    }

    public QuestionReviewView(IDSWindowController viewManager) : base(viewManager)
    {
      siteLicenseService = TinyIoCContainer.Current.Resolve<ISiteLicenseService>();
      navigating = false;
    }

    public void QuestionReviewView_Loaded()
    {
      DSCallConfig.SetMethod("questionReviewView_Initialize")
        .AddParam("session", SessionManager.Current.ToJson())
        .AddParam("isCorrect", quiz.IsCorrect)
        .AddParam("content", Explanation.GetQuestionReview(quiz, "dswebapp"))
        .AddParam("fontSize", UserSetting.ReviewFontSize)
        .AddParam("fitImage", UserSetting.FitExplanationImage)
        .AddParam("definitionUnderline", UserSetting.DefinitionUnderline)
        .Run(this);
    }

    public void QuestionReviewView_OpenInDefaultBrowser(string url)
    {
      GSWindow.Instance.OpenSystemFeature(SystemFeature.DefaultBrowser, url);
    }

    public void QuestionReviewView_InscreaseFontSize()
    {
      // No upper bound is applied; each call adds 1 and saves the result.
      var newSize = UserSetting.ReviewFontSize + 1;
      UserSetting.ReviewFontSize = newSize;

      UpdateFontSize(newSize);
    }

    public void QuestionReviewView_DecreaseFontSize()
    {
      // Keeps the size at 8 or more: at 9 a decrease gives 8, and at 8 nothing happens.
      if (UserSetting.ReviewFontSize > 8)
      {
        var newSize = UserSetting.ReviewFontSize - 1;
        UserSetting.ReviewFontSize = newSize;
        
        UpdateFontSize(newSize);
      }
    }

    private void UpdateFontSize(int fontSize)
    {
      DSCallConfig.SetMethod("questionReviewView_UpdateFontSize")
        .AddParam("fontSize", fontSize)
        .Run(this);
    }

    public void QuestionReviewView_InscreaseHeight()
    {
      // Each step is 50, so 600 becomes 650, and the stored value is what the page receives.
      UserSetting.ReviewWindowHeight += 50;
      
      UpdateWindowHeight(UserSetting.ReviewWindowHeight);
    }

    public void QuestionReviewView_DecreaseHeight()
    {
      UserSetting.ReviewWindowHeight -= 50;
      
      UpdateWindowHeight(UserSetting.ReviewWindowHeight);
    }

    private void UpdateWindowHeight(int height)
    {
      DSCallConfig.SetMethod("questionReviewView_UpdateHeight")
        .AddParam("height", height)
        .Run(this);
    }

    public void QuestionReviewView_InscreaseWidth()
    {
      UserSetting.ReviewWindowWidth += 50;
      
      UpdateWindowWidth(UserSetting.ReviewWindowWidth);
    }

    public void QuestionReviewView_DecreaseWidth()
    {
      UserSetting.ReviewWindowWidth -= 50;

      UpdateWindowWidth(UserSetting.ReviewWindowWidth);
    }

    private void UpdateWindowWidth(int width)
    {
      DSCallConfig.SetMethod("questionReviewView_UpdateWidth")
        .AddParam("width", width)
        .Run(this);
    }

    public void QuestionReviewView_ToggleFullscreen(int width, int height)
    {
      // Stores the sizes the page reports and sends them straight back.
      UserSetting.ReviewWindowWidth = width;
      UserSetting.ReviewWindowHeight = height;
      
      DSCallConfig.SetMethod("questionReviewView_ToggleFullscreen")
        .AddParam("height", UserSetting.ReviewWindowHeight)
        .AddParam("width", UserSetting.ReviewWindowWidth)
        .Run(this);
    }

    public void QuestionReviewView_FitImageChanged()
    {
      // Flips the saved setting without sending anything to the page.
      UserSetting.FitExplanationImage = !UserSetting.FitExplanationImage;
    }

    public void QuestionReviewView_DefinitionUnderlineChanged()
    {
      UserSetting.DefinitionUnderline = !UserSetting.DefinitionUnderline;
    }

    public void QuestionReviewView_Close()
    {
      // Ignored while another close or return is running, such as on a repeated key press.
      if (navigating)
      {
        return;
      }

      navigating = true;
      CloseReceiver?.Invoke();
      Close();
      navigating = false;
    }

    public async void QuestionReviewView_ReturnToPrevQuiz()
    {
      if (navigating)
      {
        return;
      }
      
      navigating = true;
      CloseReceiver?.Invoke();
      
      // The 300 ms wait sits between notifying CloseReceiver and asking the quiz page to move.
      // Because navigating stays true across it, keys pressed in the meantime are dropped.
      await Task.Delay(300);

      // Direction 1 is sent to quizView_QuizNavigation through this view before Close runs.
      DSCallConfig.SetMethod("quizView_QuizNavigation")
        .AddParam("direction", 1)
        .Run(this);
      Close();
      navigating = false;
    }

    public override void KeyDown(int keyCode)
    {
      // Space and Right both close, Left returns to the previous quiz, and other keys do nothing.
      switch ((Keys)keyCode)
      {
        case Keys.Space:
          QuestionReviewView_Close();
          break;
        case Keys.Left:
          QuestionReviewView_ReturnToPrevQuiz();
          break;
        case Keys.Right:
          QuestionReviewView_Close();
          break;
      }
    }

    public void MenuView_ShowUnlockView()
    {
      var unlockView = new UnlockView(GSWindow.ViewManager);
      unlockView.ShowModal(1024, 768);
    }

    public async void MenuView_LogOut()
    {
      // Close runs before the logout is awaited, and the menu opens only once LogOutAsync
      // finishes.
      Close();
      ShowProgressDialog("Please wait...");
      await siteLicenseService.LogOutAsync();
      HideProgressDialog();
      var menuView = new MenuView(GSWindow.ViewManager);
      menuView.ShowFullscreen();
    }
  }
}

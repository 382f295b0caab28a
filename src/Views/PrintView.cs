/*
 * Collects print options for questions, reference figures or quiz results and renders the chosen
 * kind to a file that is then opened in the browser. Callers set SelectedTab and QuizAdapter
 * before the view loads; load sends the default question options, every reference image and the
 * starting tab to the page. The page then reports tab changes, option toggles and figure
 * selections, which update printVariant, qpc and selectedIds until PrintView_PrintToBrowser
 * renders from them.
 */
using CommonLibrary.Thread;
using DSWebAppFramework.Common;
using DSWebAppFramework.Win.Controllers;
using GroundSchool.Core;
using GroundSchool.Core.Contracts.Services;
using GroundSchool.Core.DataModels.UserDatabase;
using GroundSchool.Core.Ralrevia;
using GroundSchool.Core.Print;
using GroundSchool.Views.Frame;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TinyIoC;
using Variant = GroundSchool.Core.Print.Variant;

namespace GroundSchool.Views
{
    public class PrintView : DSView
    {
        /// <summary>
        /// Tab values are converted to Print.Variant by their numeric value, both at load and in
        /// PrintView_TabChanged.
        /// </summary>
        public enum Tab
        {
            Questions = 0,
            Figures = 1,
            Results = 2,
        }

        private Tab selectedTab;
        private QuizAdapter quizAdapter;
        private Variant printVariant;
        public QuestionPrintConfiguration qpc;
        private List<int> selectedIds;
        private Core.DataModels.Image[] images;

        private readonly ISiteLicenseService siteLicenseService;

        public Tab SelectedTab
        {
            set { selectedTab = value; }
        }

        /// <summary>
        /// Question and result printing read this adapter and its Result; figure printing does not
        /// use it.
        /// </summary>
        public QuizAdapter QuizAdapter
        {
            set { quizAdapter = value; }
        }

        public PrintView(IDSWindowController viewManager)
            : base(viewManager)
        {
            selectedTab = Tab.Questions;
            siteLicenseService = TinyIoCContainer.Current.Resolve<ISiteLicenseService>();
        }

        public void PrintView_Loaded()
        {
            printVariant = (Variant)selectedTab;

            qpc = new QuestionPrintConfiguration();
            selectedIds = new List<int>();
            images = ReferenceImagesCollection.Instance.AllImages.ToArray();

            DSCallConfig.SetMethod("printView_Initialize")
                .AddParam("questionPrintConfiguration", qpc.ToJson())
                .AddParam("figures", images.ToJson())
                .AddParam("selectedTab", (int)selectedTab)
                .Run(this);
        }

        public void PrintView_TabChanged(int variant)
        {
            printVariant = (Variant)variant;
        }

        public void PrintView_QuestionPrintVariantChanged(int variant)
        {
            qpc.PrintVariant = (QuestionVariant)variant;
        }

        /// <summary>
        /// The toggles carry no value from the page and only flip the flag, so qpc matches the page
        /// only if each click is reported exactly once.
        /// </summary>
        public void PrintView_QuestionReferenceFiguresChanged()
        {
            qpc.PrintReferenceFigures = !qpc.PrintReferenceFigures;
        }

        public void PrintView_QuestionIncorrectOnlyChanged()
        {
            qpc.PrintIncorrectOnly = !qpc.PrintIncorrectOnly;
        }

        public void PrintView_QuestionSuppressDuplicatesChanged()
        {
            qpc.SuppressDuplicates = !qpc.SuppressDuplicates;
        }

        public void PrintView_FigureSelectionChanged(int figureId)
        {
            if (selectedIds.Contains(figureId))
            {
                selectedIds.Remove(figureId);
                return;
            }

            selectedIds.Add(figureId);
        }

        public void PrintView_SelectAll()
        {
            selectedIds = images.Select(x => x.Id).ToList();
        }

        public void PrintView_SelectNone()
        {
            selectedIds.Clear();
        }

        /// <summary>
        /// Returns the application's temporary root folder without showing any dialog, so output
        /// always goes there.
        /// </summary>
        public async Task<string> OpenFolderDialog()
        {
            return ApplicationData.Instance.TemporaryRootFolder;
        }

        public async void PrintView_PrintToBrowser()
        {
            // Only figure printing needs a selection; with none selected a warning is shown and
            // nothing is rendered.
            if (printVariant == Variant.Figures)
            {
                if (selectedIds.Count <= 0)
                {
                    ShowMessage("Ground School", RalreviaHelper.TextConstants.PRINT_EMPTY_FIGURES_LIST_WARNING, "Close");
                    return;
                }
            }
            
            var directory = await OpenFolderDialog();
            if (directory == null) { return; }

            // Rendering runs on a background thread with the progress dialog around it; each
            // variant's renderer writes into the directory and returns the path that the browser
            // then opens. A variant outside the three cases leaves the path empty.
            DSThread.RunInBackground(() => 
            {
                ShowProgressDialog("Please wait...");

                var path = string.Empty;


                switch (printVariant)
                {
                    case Variant.Questions:
                        path = new QuestionPrintRenderer(directory, qpc, quizAdapter).Render();
                        break;
                    case Variant.Figures:
                        path = new FiguresPrintRenderer(directory, selectedIds.ToArray()).Render();
                        break;
                    case Variant.QuizResult:
                        path = new ResultsPrintRenderer(directory, quizAdapter.Result).Render();
                        break;
                }

                GSWindow.Instance.OpenSystemFeature(SystemFeature.Browser, path, true);

                HideProgressDialog();
            });
        }

        public void PrintView_ShowSuppressDuplicatesHelp()
        {
            new HelpView(GSWindow.ViewManager)
            {
                HelpTitle = RalreviaHelper.TextConstants.SUPPRESS_DUPLICATES_HELP_TITLE,
                HelpText = RalreviaHelper.TextConstants.SUPPRESS_DUPLICATES_HELP_TEXT
            }.ShowModal(1024, 768);
        }

        public void PrintView_Close()
        {
            Close();
        }

        public void MenuView_ShowUnlockView()
        {
            new UnlockView(GSWindow.ViewManager).ShowModal(1024, 768);
        }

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

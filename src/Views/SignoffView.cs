/*
 * Shows signoff text built from the current session's test and a given score, and opens the
 * signoff web page on request.
 */
using DSWebAppFramework.Common;
using GroundSchool.Core;
using GroundSchool.Core.Contracts.Services;
using TinyIoC;
using GroundSchool.Core.DataModels;
using GroundSchool.Core.Ralrevia;

namespace GroundSchool.Views
{
    public class SignoffView : DSView
    {
        // *** PARAMS ***

        public int Score;
        private ISignoffService signoffService;


        //*** PUBLIC METHODS ***

        public SignoffView(IDSWindowController wc) : base(wc)
        {
            signoffService = TinyIoCContainer.Current.Resolve<ISignoffService>();
        }


        // *** EVENT HANLERS ***

        public void SignoffView_Loaded()
        {
            // The test comes from the current session while the score comes from the field set by
            // the opener.
            Test test = Test.GetById(SessionManager.Current.TestId);

            DSCallConfig.SetMethod("signoffView_Initialize")
                .AddParam("signoff-text", signoffService.GetSignoffFormattedText(test, Score))
                .Run(this);
        }

        public void SignoffView_OpenSignoffLink()
        {
            GSWindow.Instance.OpenSystemFeature(SystemFeature.Browser, RalreviaHelper.TextConstants.SINGNOFF_URL);
        }

        public void SignoffView_Close()
        {
            Close();
        }
    }
}

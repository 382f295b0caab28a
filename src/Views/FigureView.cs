/*
 * Shows one reference figure: on load it looks up the Image with id FigureId, turns it into JSON
 * and sends it to figureView_Initialize, so FigureId must be set first.
 */
using DSWebAppFramework.Common;
using DSWebAppFramework.Win;
using GroundSchool.Core.DataModels;

namespace GroundSchool.Views
{
    public class FigureView : DSView
    {
        public int FigureId;

        public FigureView(IDSWindowController viewManager) : base(viewManager)
        {
            
        }

        public void FigureView_Loaded()
        {
            DSCallConfig.SetMethod("figureView_Initialize").AddParam("figure", Image.GetReferenceImageJson(Image.GetById(FigureId), "dswebapp")).Run(this);
        }

        public void FigureView_Close()
        {
            Close();
        }
    }
}

/*
 * Shows a fixed list of aviation handbooks: on load it sends their titles and links as JSON to
 * aviationLibraryView_Initialize, and closing just closes the view.
 */
using DSWebAppFramework.Common;
using GroundSchool.Core;

namespace GroundSchool.Views.Frame
{
    public class AviationLibraryView : DSView
    {
        /// <summary>
        /// The anonymous objects have lowercase title and url members, so the serialized JSON
        /// carries exactly those property names for the receiving script; the static array is
        /// shared by all instances.
        /// </summary>
        private static readonly object[] documents =
        {
            new { title = "Pilot's Handbook of Aeronautical Knowledge", url = "http://www.vendor-site.example/library/phak.pdf" },
            new { title = "Airplane Flying Handbook", url = "http://www.vendor-site.example/library/afh.pdf" },
            new { title = "Instrument Flying Handbook", url = "http://www.vendor-site.example/library/ifh.pdf" },
            new { title = "Aeronautical Information Manual", url = "http://www.vendor-site.example/library/aim.pdf" },
        };

        public AviationLibraryView(IDSWindowController viewManager) : base(viewManager)
        {
        }

        public void AviationLibraryView_Loaded()
        {
            DSCallConfig.SetMethod("aviationLibraryView_Initialize")
                .AddParam("documents", documents.ToJson())
                .Run(this);
        }

        public void AviationLibraryView_Close()
        {
            Close();
        }
    }
}

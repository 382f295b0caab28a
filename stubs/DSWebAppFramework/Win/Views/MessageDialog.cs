// Stand-in for the maker's UI framework (DSWebAppFramework): an open message or confirmation dialog.
using System;

namespace DSWebAppFramework.Win.Views
{
    public class MessageDialog
    {
        public string Title { get; set; }

        public string Text { get; set; }

        public string[] Buttons { get; set; }

        /// <summary>Gets the index of the pressed button; null for a plain message.</summary>
        public Action<int> Callback { get; set; }

        public string AgreeText { get; set; }

        public int ButtonNeedingAgreement { get; set; } = -1;

        public bool Agreed { get; set; }
    }
}

// Stand-in for the maker's UI framework (DSWebAppFramework): the base of every view, the C# side of a page.
using System;
using System.IO;
using System.Threading;

namespace DSWebAppFramework.Common
{
    public abstract class DSView
    {
        private static int lastId;

        protected DSView(IDSWindowController windowController)
        {
            Controller = windowController;
            UniqueId = Interlocked.Increment(ref lastId).ToString();
        }

        internal IDSWindowController Controller { get; }

        public string UniqueId { get; }

        public bool IsVisible => Controller.IsOpen(this);

        public virtual string ViewPath
        {
            get
            {
                var name = GetType().Name;
                return Path.Combine(DSResources.ResourcesPath, "Assets", "dauntless", "Views", name, name + ".html");
            }
        }

        public virtual void KeyDown(int keyCode)
        {
        }

        public void ShowModal() => ShowModal(1024, 768);

        public void ShowModal(int width, int height) => Controller.Show(this, width + "x" + height, false);

        public void ShowFullscreen() => Controller.Show(this, "fullscreen", true);

        public virtual void Close() => Controller.Close(this);

        protected void ShowProgressDialog(string text = "Please wait...") => Controller.ShowProgress(text);

        protected void HideProgressDialog() => Controller.HideProgress();

        protected void ShowMessage(string title, string message, string buttonText)
        {
            Controller.ShowDialog(title, message, null, null, -1, buttonText);
        }

        protected void ShowConfirmationDialog(string title, string message, Action<int> callback, params string[] buttons)
        {
            Controller.ShowDialog(title, message, null, callback, -1, buttons);
        }

        protected void ShowConfirmationDialogWithAgreeCheckbox(string title, string message, string agreeText,
            Action<int> callback, int buttonNeedingAgreement, params string[] buttons)
        {
            Controller.ShowDialog(title, message, agreeText, callback, buttonNeedingAgreement, buttons);
        }
    }
}

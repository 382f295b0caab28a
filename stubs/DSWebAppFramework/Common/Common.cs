// Stand-in for the maker's UI framework (DSWebAppFramework): the controller contract, page calls and small types.
using System;
using System.Collections.Generic;

namespace DSWebAppFramework.Common
{
    /// <summary>The window-level host the views and components talk to (implemented by WindowController).</summary>
    public interface IDSWindowController
    {
        void Show(DSView view, string size, bool fullscreen);

        void Close(DSView view);

        bool IsOpen(DSView view);

        void Call(DSView view, string method, IEnumerable<KeyValuePair<string, object>> parameters);

        void ShowProgress(string text);

        void HideProgress();

        void ShowDialog(string title, string message, string agreeText, Action<int> callback, int buttonNeedingAgreement, params string[] buttons);

        void Register(DSFunctionalComponent component);
    }

    public sealed class DSCallConfig
    {
        private readonly string method;
        private readonly List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();

        private DSCallConfig(string method)
        {
            this.method = method;
        }

        public static DSCallConfig SetMethod(string jsFunctionName) => new DSCallConfig(jsFunctionName);

        public DSCallConfig AddParam(string name, object value)
        {
            parameters.Add(new KeyValuePair<string, object>(name, value));
            return this;
        }

        public void Run(DSView view) => view.Controller.Call(view, method, parameters);
    }

    /// <summary>The name the page calls a method by, besides its C# name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DSJavascriptMethodAttribute : Attribute
    {
        public DSJavascriptMethodAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public enum SystemFeature
    {
        Browser,
        OpenUrl,
        DefaultBrowser,
        WebBrowser,
        OpenWithAssociatedProgram,
        Calculator
    }

    public static class DSResources
    {
        public static string ResourcesPath => AppDomain.CurrentDomain.BaseDirectory;
    }

    /// <summary>An object the pages can call besides their views; it registers itself with the controller.</summary>
    public abstract class DSFunctionalComponent
    {
        protected DSFunctionalComponent(IDSWindowController windowController)
        {
            windowController.Register(this);
        }
    }
}

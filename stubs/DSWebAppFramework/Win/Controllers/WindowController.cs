// Stand-in for the maker's UI framework (DSWebAppFramework): the open views, dialogs and progress of the host
// window, its log lines and the commands that stand in for the pages' calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using CommonLibrary.Logger;
using DSWebAppFramework.Common;
using DSWebAppFramework.Win.Views;

namespace DSWebAppFramework.Win.Controllers
{
    public class WindowController : IDSWindowController
    {
        private readonly object sync = new object();
        private readonly Action<Action> post;
        private readonly List<DSView> views = new List<DSView>();
        private readonly List<MessageDialog> dialogs = new List<MessageDialog>();
        private readonly List<DSFunctionalComponent> components = new List<DSFunctionalComponent>();
        private int progress;

        /// <param name="post">Runs an action later on the window's thread.</param>
        public WindowController(Action<Action> post)
        {
            this.post = post;
        }

        public static void Log(string line)
        {
            DSLog.Write(line.Replace("\r\n", "\n").Replace("\r", "\n").Replace("\n", "\\n"));
        }

        public static string Format(object value)
        {
            if (value == null)
            {
                return "null";
            }
            if (value is bool)
            {
                return (bool)value ? "true" : "false";
            }
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        #region IDSWindowController

        public void Show(DSView view, string size, bool fullscreen)
        {
            var name = view.GetType().Name;
            var path = view.ViewPath;
            if (path.StartsWith(DSResources.ResourcesPath))
            {
                path = path.Substring(DSResources.ResourcesPath.Length).TrimStart(Path.DirectorySeparatorChar).Replace('\\', '/');
            }
            lock (sync)
            {
                if (fullscreen)
                {
                    for (var i = views.Count - 1; i >= 0; i--)
                    {
                        Log("[close] " + views[i].GetType().Name);
                    }
                    views.Clear();
                }
                views.Remove(view);
                views.Add(view);
                // Queued before the line is logged: a command sent on seeing it runs after X_Loaded.
                post(() =>
                {
                    if (IsOpen(view))
                    {
                        Invoke(view, view.GetType().GetMethod(name + "_Loaded", Type.EmptyTypes), new string[0]);
                    }
                });
                Log($"[open] {name} {size} {path}");
            }
        }

        public void Close(DSView view)
        {
            lock (sync)
            {
                if (views.Remove(view))
                {
                    Log("[close] " + view.GetType().Name);
                }
            }
        }

        public bool IsOpen(DSView view)
        {
            lock (sync)
            {
                return views.Contains(view);
            }
        }

        public void Call(DSView view, string method, IEnumerable<KeyValuePair<string, object>> parameters)
        {
            Log($"{view.GetType().Name} <- {method}({string.Join(", ", parameters.Select(p => p.Key + "=" + Format(p.Value)))})");
        }

        public void ShowProgress(string text)
        {
            lock (sync)
            {
                if (progress++ == 0)
                {
                    Log("[progress] " + text);
                }
            }
        }

        public void HideProgress()
        {
            lock (sync)
            {
                if (progress > 0 && --progress == 0)
                {
                    Log("[progress] hidden");
                }
            }
        }

        public void ShowDialog(string title, string message, string agreeText, Action<int> callback, int buttonNeedingAgreement, params string[] buttons)
        {
            var dialog = new MessageDialog { Title = title, Text = message, Buttons = buttons, Callback = callback, AgreeText = agreeText, ButtonNeedingAgreement = buttonNeedingAgreement };
            var line = $"[{(callback == null ? "message" : "dialog")}] {title}: {message}"
                + string.Concat(buttons.Select((b, i) => $" [{i}] {b}"))
                + (agreeText == null ? "" : $" (tick \"{agreeText}\" with 'agree' for button {buttonNeedingAgreement})");
            lock (sync)
            {
                dialogs.Add(dialog);
                Log(line);
            }
        }

        public void Register(DSFunctionalComponent component)
        {
            lock (sync)
            {
                components.Add(component);
            }
        }

        #endregion

        /// <summary>Runs one command; call it on the window's thread.</summary>
        public void Execute(string command)
        {
            Log("> " + command);
            var args = Regex.Matches(command, "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                .Select(m => m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).ToArray();
            if (args.Length == 0)
            {
                return;
            }
            DSView[] open;
            lock (sync)
            {
                open = views.AsEnumerable().Reverse().ToArray();
            }
            int number;
            if (args[0] == "answer" && args.Length == 2 && int.TryParse(args[1], out number))
            {
                Answer(number);
            }
            else if (args[0] == "agree" && args.Length == 1)
            {
                lock (sync)
                {
                    var dialog = dialogs.LastOrDefault();
                    if (dialog?.AgreeText == null)
                    {
                        Log("[error] no open dialog has an agree checkbox");
                        return;
                    }
                    dialog.Agreed = true;
                }
            }
            else if (args[0] == "key" && args.Length == 2 && int.TryParse(args[1], out number))
            {
                if (open.Length == 0)
                {
                    Log("[error] no open view");
                    return;
                }
                Log($"[key] {number} {open[0].GetType().Name}");
                Try(() => open[0].KeyDown(number));
            }
            else
            {
                var target = open.Cast<object>().Concat(components).Select(o => new { o, m = Find(o, args[0]) }).FirstOrDefault(x => x.m != null);
                if (target == null)
                {
                    Log("[error] nothing open has " + args[0]);
                }
                else
                {
                    Invoke(target.o, target.m, args.Skip(1).ToArray());
                }
            }
        }

        private void Answer(int button)
        {
            MessageDialog dialog;
            lock (sync)
            {
                dialog = dialogs.LastOrDefault();
                if (dialog == null || button < 0 || button >= dialog.Buttons.Length)
                {
                    Log("[error] no such button: " + button);
                    return;
                }
                if (button == dialog.ButtonNeedingAgreement && !dialog.Agreed)
                {
                    Log($"[error] button {button} needs 'agree' first");
                    return;
                }
                dialogs.Remove(dialog);
                Log($"[answer] {button} {dialog.Buttons[button]}");
            }
            if (dialog.Callback != null)
            {
                Try(() => dialog.Callback(button));
            }
        }

        private static MethodInfo Find(object target, string name)
        {
            return target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(m =>
                !m.IsSpecialName
                && !new[] { typeof(object), typeof(DSView), typeof(DSFunctionalComponent) }.Contains(m.GetBaseDefinition().DeclaringType)
                && (m.Name == name || m.GetCustomAttribute<DSJavascriptMethodAttribute>()?.Name == name));
        }

        private static void Invoke(object target, MethodInfo method, string[] args)
        {
            if (method == null)
            {
                return;
            }
            Try(() =>
            {
                var parameters = method.GetParameters();
                if (args.Length > parameters.Length || parameters.Skip(args.Length).Any(p => !p.HasDefaultValue))
                {
                    throw new ArgumentException($"{method.Name} takes {parameters.Length} arguments");
                }
                var values = parameters.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
                var result = method.Invoke(target, values);
                if (target is DSFunctionalComponent)
                {
                    Log($"{target.GetType().Name}.{method.Name} -> {Format(result)}");
                }
            });
        }

        private static object Convert(string arg, Type type)
        {
            if (type == typeof(object[]))
            {
                return arg.Length == 0 ? new object[0] : arg.Split(',').Cast<object>().ToArray();
            }
            return type == typeof(object) ? arg : System.Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
        }

        private static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Log("[error] " + ((e as TargetInvocationException)?.InnerException ?? e));
            }
        }
    }
}

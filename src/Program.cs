/*
 * After start-up setup, creates the main window, which makes ViewManager usable, then shows the
 * menu fullscreen and runs the message loop.
 */
using System;
using System.Windows.Forms;
using GroundSchool.Helpers;
using GroundSchool.Views;

namespace GroundSchool
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            ApplicationHelper.StartUp();

            var window = new GSWindow();
            new MenuView(GSWindow.ViewManager).ShowFullscreen();
            Application.Run(window);
        }
    }
}

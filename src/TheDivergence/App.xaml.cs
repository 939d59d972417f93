/*
 * Starts the WinUI app and builds its main window from command-line arguments, read from the
 * process instead of from the launch event arguments.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml;

namespace TheDivergence
{
    public partial class App : Application
    {
        private Window? _window;

        public App()
        {
            InitializeComponent();
        }

        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            var folders = new List<string>();
            string? patternsFile = null;
            var commandLine = Environment.GetCommandLineArgs();
            // Index 0 holds the program's own path, so reading starts at 1. "--patterns" takes the
            // next argument, so "--patterns p.conf a b" gives file p.conf and folders a and b.
            for (int i = 1; i < commandLine.Length; i++)
            {
                if (commandLine[i] == "--patterns" && i + 1 < commandLine.Length)
                    patternsFile = commandLine[++i];
                else
                    folders.Add(commandLine[i]);
            }

            _window = new MainWindow(folders, patternsFile);
            _window.Activate();
        }
    }
}

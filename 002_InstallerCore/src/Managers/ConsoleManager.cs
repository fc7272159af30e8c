/*
 * Writes coloured text to a console window that it creates and shows on demand, so output works
 * even in a process started without one. Write and WriteLine both go through WriteToConsole, which
 * calls Show to allocate and rebind a console when needed, sets the colours, writes, then resets
 * to white on black. ConsoleProcess caches whichever process owned the foreground window when it
 * was first read.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Installer.Core.Resources.Languages;
using Installer.Core.Utilities.Logging;
using Installer.Core.WindowsApi.Kernel32Api;
using Installer.Core.WindowsApi.User32Api;

namespace Installer.Core.Managers
{
    public static partial class ConsoleManager
    {
        private const ConsoleColor DefaultTextColor = ConsoleColor.White;
        private const ConsoleColor DefaultBackgroundColor = ConsoleColor.Black;

        private static Process _consoleProcess;
        public static Process ConsoleProcess
        {
            get
            {
                if (_consoleProcess == null)
                {
                    // Taken from the foreground window at first access only; a later change of
                    // focus does not update the cached process.
                    User32.SafeGetWindowThreadProcessId(User32.SafeGetForegroundWindow(), out var processId);
                    _consoleProcess = Process.GetProcessById(processId);
                }
                
                return _consoleProcess;
            }
        }

        public static void WriteLine(string text, ConsoleColor textColor = DefaultTextColor, ConsoleColor backgroundColor = DefaultBackgroundColor)
        {
            WriteToConsole(text, true, textColor, backgroundColor);
        }

        public static void Write(string text, ConsoleColor textColor = DefaultTextColor, ConsoleColor backgroundColor = DefaultBackgroundColor)
        {
            WriteToConsole(text, false, textColor, backgroundColor);
        }

        /// <summary>
        /// True while the process has a console window.
        /// </summary>
        public static bool HasConsole => Kernel32Api.SafeGetConsoleWindow() != IntPtr.Zero;

        /// <summary>
        /// Shows the console window, giving the process a new console first when it has none.
        /// </summary>
        public static void Show()
        {
            // An existing console keeps its current writer; only a newly allocated one gets
            // Console.Out rebound.
            if (!HasConsole)
            {
                Kernel32Api.SafeAllocConsole();
                // Console.Out may have been bound while there was no console: bind it to the new
                // one, in UTF-8 so that every language's text shows.
                Console.OutputEncoding = Encoding.UTF8;
                Console.SetOut(new StreamWriter(Console.OpenStandardOutput(), new UTF8Encoding(false)) { AutoFlush = true });
            }

            // 5 is the ShowWindow show command.
            User32.SafeShowWindow(Kernel32Api.SafeGetConsoleWindow(), 5);
        }

        public static void Hide()
        {
            // Only the window is hidden; the console stays attached, and the next write shows it
            // again through Show.
            User32.SafeShowWindow(Kernel32Api.SafeGetConsoleWindow(), 0);
        }

        public static void DetachConsole()
        {
            Kernel32Api.SafeFreeConsole();
        }

        public static void WaitForEnterKey()
        {
            WriteToConsole(Lang.CommandLineParser_WaitForEnterKey, true);

            // Polls until Enter is pressed, reading other keys without echoing them and discarding
            // them.
            while (true)
            {
                if (Console.KeyAvailable)
                {
                    if (Console.ReadKey(true).Key == ConsoleKey.Enter)
                        break;
                }
            }
        }

        private static void WriteToConsole(string text, bool newLineAtEnd, ConsoleColor textColor = DefaultTextColor, ConsoleColor backgroundColor = DefaultBackgroundColor)
        {
            try
            {
                Show();
                Console.BackgroundColor = backgroundColor;
                Console.ForegroundColor = textColor;

                if (newLineAtEnd)
                {
                    Console.WriteLine(text);
                }
                else
                {
                    Console.Write(text);
                }

                // Colours return to the fixed defaults, not to whatever was set before the call.
                Console.BackgroundColor = DefaultBackgroundColor;
                Console.ForegroundColor = DefaultTextColor;
            }
            catch (IOException e)
            {
                // Only IOException is logged here; other exceptions from the console calls reach
                // the caller.
                Logger.Exception(e, "Something went wrong while writing to console.");
            }
        }

        private static void Toggle()
        {
            // Tests whether a console exists, not whether its window is visible, so an already
            // hidden console is hidden again rather than shown.
            if (HasConsole) Hide(); else Show();
        }
    }
}

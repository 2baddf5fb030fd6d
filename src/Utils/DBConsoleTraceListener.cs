/*
 * Shows trace output in a console window opened for a GUI process, and supplies a comparer that
 * orders files oldest-first by last write time. DisplayDebugConsole registers one shared listener
 * with Trace and allocates the console. HideDebugConsole unregisters that listener and releases
 * the console. The static field between them makes repeated calls to either method do nothing.
 * Write and WriteLine forward straight to Console, so output appears only while a console is
 * attached.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace DorreZo.Utils
{
    public class DBConsoleTraceListener : TraceListener
    {
        #region private member fields and methods
        /// <summary>
        /// Non-null exactly while the listener is registered with Trace; both static methods test
        /// it to stay idempotent.
        /// </summary>
        private static DBConsoleTraceListener _consoleListener;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AllocConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeConsole();
        #endregion

        #region Static methods
        public static void DisplayDebugConsole()
        {
            if (_consoleListener == null)
            {
                // Create and hook only once
                _consoleListener = new DBConsoleTraceListener();
                Trace.Listeners.Add(_consoleListener);

                // Create the Console window
                AllocConsole();

                //Initialize the height of the console window
                Console.BufferHeight = 999;
                // The window shows 45 of the 999 buffered lines, and the width set below gives
                // window and buffer the same 125 columns, so long lines wrap instead of scrolling
                // sideways.
                Console.WindowHeight = 45;

                //Initialize the width of the console window
                int windowWidth = 125;
                Console.WindowWidth = windowWidth;
                Console.BufferWidth = windowWidth;
                Console.Title = "Garvevio Console Trace Listener";
            }
        }

        public static void HideDebugConsole()
        {
            if (_consoleListener != null)
            {
                Trace.Listeners.Remove(_consoleListener);

                _consoleListener = null;
                FreeConsole();
            }
        }

        public override void Write(object o)
        {
            Console.Write(o);
        }
        #endregion

        #region Private member fields and methods

        public override void WriteLine(object o)
        {
            Console.WriteLine(o);
        }

        public override void Write(string message)
        {
            Console.Write(message);
        }

        public override void WriteLine(string message)
        {
            Console.WriteLine(message);
        }

        #endregion
    }

    /// <summary>
    /// Orders FileInfo objects by LastWriteTime ascending, so Array.Sort puts the oldest file
    /// first; any other object type throws InvalidCastException at the cast.
    /// </summary>
    class CompareFileInfo : IComparer
    {
        #region IComparer Members
        public int Compare(object x, object y)
        {
            FileInfo xInfo = (FileInfo)x;
            FileInfo yInfo = (FileInfo)y;
            return DateTime.Compare(xInfo.LastWriteTime, yInfo.LastWriteTime);
        }
        #endregion
    }
}

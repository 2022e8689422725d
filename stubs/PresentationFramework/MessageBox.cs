// Stand-in for WPF's PresentationFramework, which Mono does not have: without an assembly of this
// name Mono cannot compile Logger.Log at all. Only the programs that run here (tests, example)
// reference it; the library compiles against the real one. It holds just what Logger calls.
using System;

namespace System.Windows
{
    public enum MessageBoxResult
    {
        None = 0,
        OK = 1
    }

    public static class MessageBox
    {
        /// <summary>
        /// Writes the text to standard error instead of showing a modal box.
        /// </summary>
        public static MessageBoxResult Show(string messageBoxText)
        {
            Console.Error.WriteLine(messageBoxText);
            return MessageBoxResult.OK;
        }
    }
}

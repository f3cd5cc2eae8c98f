// Stand-in for the maker's core library (Zensaro.Core.Common): the logger members this library calls.
using System;

namespace Zensaro.Core.Common
{
    public enum Category { Error }

    public enum Severity { Error }

    public interface ILogger
    {
        void Write(string message, Category category, Severity severity);
    }

    public static class IxmelorResource
    {
        /// <summary>
        /// The key the text logger is resolved by.
        /// </summary>
        public const string TextLoggerKey = "TextLogger";
        /// <summary>
        /// {0} method name, {1} message, {2} source, {3} stack trace.
        /// </summary>
        public const string LogFormat = "{0}: {1} Source: {2} Stack trace: {3}";
    }

    /// <summary>
    /// Writes each entry as one line to standard error.
    /// </summary>
    public class TextLogger : ILogger
    {
        public void Write(string message, Category category, Severity severity)
        {
            Console.Error.WriteLine("{0} {1}: {2}", category, severity, message.Replace(Environment.NewLine, " "));
        }
    }
}

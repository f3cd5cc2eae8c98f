// Stand-in for the maker's core library (Utilities): the container resolves the text logger only.
using System;
using Zensaro.Core.Common;

namespace Utilities
{
    public static class DIContainer
    {
        private static readonly ILogger textLogger = new TextLogger();

        public static T Resolve<T>(string key)
        {
            if (key == IxmelorResource.TextLoggerKey)
            {
                return (T)textLogger;
            }
            throw new ArgumentException("Nothing is registered under the key " + key + ".");
        }
    }
}

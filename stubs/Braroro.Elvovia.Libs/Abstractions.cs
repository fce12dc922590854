// Replacement of the maker's abstractions library: clock, ids, random numbers, logging and extensions.
using System;
using System.Collections.Generic;

namespace Braroro.Elvovia.TC.Libs.Abstractions
{
    public static class Clock
    {
        public static DateTime Now => DateTime.UtcNow;
    }

    public static class UidGenerator
    {
        public static string New => Guid.NewGuid().ToString("N");
    }

    public static class RandomGenerator
    {
        /// <summary>
        /// A whole number from min to max, both included.
        /// </summary>
        public static int Int(int min, int max) => Random.Shared.Next(min, max + 1);
    }

    public class ValidationException : Exception
    {
        public ValidationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Logging
{
    public static class Logger
    {
        public static void Debug(string message, params object[] args) => Write("DEBUG", args.Length == 0 ? message : string.Format(message, args));

        public static void Info(string message) => Write("INFO", message);

        public static void Warn(string message, Exception exception = null) => Write("WARN", message, exception);

        public static void Error(string message, Exception exception = null) => Write("ERROR", message, exception);

        public static void Error(Exception exception) => Write("ERROR", exception.Message, exception);

        private static void Write(string level, string message, Exception exception = null)
            => Console.WriteLine($"{DateTime.UtcNow:O} {level} {message}{(exception == null ? "" : " - " + exception)}");
    }
}

namespace Braroro.Elvovia.TC.Libs.Abstractions.Extensions
{
    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this ICollection<T> collection) => collection == null || collection.Count == 0;

        public static TValue GetOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
            => dictionary.TryGetValue(key, out var value) ? value : default;
    }
}

using System;

namespace Evvovik.Api.Common.V2
{
	/// <summary>
	/// Shared guard helpers for the public configuration types; every failure throws a plain
	/// Exception whose message carries the given name, so callers cannot catch a narrower type.
	/// </summary>
	internal static class Assertion
    {
        /// <summary>
        /// Asserts the specified value is not null.
        /// </summary>
        /// <param name="value">The value to be checked.</param>
        /// <param name="name">The name of the variable holding the value.</param>
        /// <exception cref="Exception">Thrown, if the value is null.</exception>
        public static void NotNull(object value, string name)
        {
            // Only null is rejected here; empty strings and default values pass.
            if (value == null)
            {
                throw new Exception("Value must not be null: " + name);
            }
        }

        /// <summary>
        /// Asserts the specified string value is not null.
        /// </summary>
        /// <param name="value">The value to be checked.</param>
        /// <param name="name">The name of the variable holding the value.</param>
        /// <exception cref="Exception">Thrown, if the value is null or empty.</exception>
        public static void NotNullOrEmpty(string value, string name)
        {
            if (value == null)
            {
                throw new Exception("Value must not be null: " + name);
            }

            // Checked after the null test so the message tells null and empty apart.
            if (value.Length == 0)
            {
                throw new Exception("String must not be empty: " + name);
            }
        }

        /// <summary>
        /// Asserts the specified string value is not null or contains only whitespace characters.
        /// </summary>
        /// <param name="value">The value to be checked.</param>
        /// <param name="name">The name of the variable holding the value.</param>
        /// <exception cref="Exception">Thrown, if the value is null, empty or contains only whitespace characters.</exception>
        public static void NotNullOrWhiteSpace(string value, string name)
        {
            if (value == null)
            {
                throw new Exception("Value must not be null: " + name);
            }

            // An empty string is reported as empty, not as whitespace, even though it has no
            // non-whitespace characters.
            if (value.Length == 0)
            {
                throw new Exception("String must not be empty: " + name);
            }

            bool isWhiteSpace = true;
            // Stops at the first non-whitespace character, so "  a" passes after checking three
            // characters.
            foreach (char c in value)
            {
                if (!char.IsWhiteSpace(c))
                {
                    isWhiteSpace = false;
                    break;
                }
            }

            if (isWhiteSpace)
            {
                throw new Exception("String must not be whitespace: " + name);
            }
        }

        /// <summary>
        /// Assert that an expression evaluates to true.
        /// </summary>
        /// <param name="condition">The expression to be evaluated</param>
        /// <exception cref="Exception">Thrown, if the condition is false.</exception>
        public static void IsTrue(bool condition)
        {
            if (!condition)
            {
                // No message is given here, so the exception does not say which expression failed.
                throw new Exception("Assertion failed. Expression validation failed.");
            }
        }

        /// <summary>
        /// Assert that an expression evaluates to true.
        /// </summary>
        /// <param name="condition">The expression to be evaluated.</param>
        /// <param name="message">The message which explains the assertion.</param>
        /// <exception cref="Exception">Thrown, if the condition is false.</exception>
        public static void IsTrue(bool condition, string message)
        {
            if (!condition)
            {
                // The message is appended to "Assertion failed. ", so "orderHint >= 0" becomes
                // "Assertion failed. orderHint >= 0".
                throw new Exception("Assertion failed. " + message);
            }
        }
	}
}

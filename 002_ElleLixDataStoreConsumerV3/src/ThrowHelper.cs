using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using JetBrains.Annotations;

namespace ElleLix.DataStore.Consumer.V3
{
    /// <summary> A throw helper. </summary>
    internal static class ThrowHelper
    {
        /// <summary> Require arguments not be null. </summary>
        /// <param name="argument"> The argument.  </param>
        /// <param name="argumentName"> Name of the argument. </param>
        /// <exception cref="ArgumentNullException"> has a null value.</exception>
        [AssertionMethod]
        public static void ThrowIfArgumentNull<T>([ValidatedNotNull, AssertionCondition(AssertionConditionType.IS_NOT_NULL), NoEnumeration] T argument, string argumentName) where T : class
        {
            // The ValidatedNotNull and AssertionCondition attributes on the parameter tell
            // analyzers that the argument is non-null after this returns. Keep the null test here
            // so that promise stays true.
            if (argument == null)
            {
                // Every throw goes through LogAndThrow, so a throw made there is the single point
                // where this helper raises errors.
                LogAndThrow(new ArgumentNullException(argumentName));
            }
        }

        /// <summary> Require arguments not be null or empty. </summary>
        /// <param name="argument"> The argument.  </param>
        /// <param name="argumentName"> Name of the argument. </param>
        /// <exception cref="ArgumentNullException">has a null value.</exception>
        [AssertionMethod]
        public static void ThrowIfArgumentNullOrEmpty<T>([ValidatedNotNull, AssertionCondition(AssertionConditionType.IS_NOT_NULL)] IEnumerable<T> argument, string argumentName)
        {
            // Null is checked before emptiness because IsEmpty is called on the argument and could
            // not run on a null sequence.
            if (argument == null)
            {
                LogAndThrow(new ArgumentNullException(argumentName));
            }

            // This may enumerate the sequence to test for a first element, so a lazy or one-shot
            // sequence can be partly consumed before the caller uses it.
            if (argument.IsEmpty())
            {
                LogAndThrow(new ArgumentException("Value must not be empty.", argumentName));
            }
        }

        /// <summary> Require arguments not be null, empty or whitespace. </summary>
        /// <param name="argument"> The argument.  </param>
        /// <param name="argumentName"> Name of the argument. </param>
        /// <exception cref="ArgumentNullException"> has a null value.</exception>
        [AssertionMethod]
        public static void ThrowIfArgumentNullOrWhiteSpace([ValidatedNotNull, AssertionCondition(AssertionConditionType.IS_NOT_NULL)] String argument, string argumentName)
        {
            // A null argument gets ArgumentNullException and a blank one gets ArgumentException,
            // so callers can tell the two cases apart.
            if (argument == null)
            {
                LogAndThrow(new ArgumentNullException(argumentName));
            }

            // ReSharper disable once AssignNullToNotNullAttribute
            if (String.IsNullOrWhiteSpace(argument))
            {
                // An empty string or one made only of whitespace ends up here, for example "" or "
                // ".
                LogAndThrow(new ArgumentException("Value must not be empty or only whitespace.", argumentName));
            }
        }

        /// <summary> Require file exist. </summary>
        /// <param name="fileName"> Name of the file. </param>
        /// <exception cref="FileNotFoundException"> file does not exist.</exception>
        [AssertionMethod]
        public static void ThrowIfFileNotfound(string fileName)
        {
            // File.Exists returns false both for a null or invalid path and for a file the caller
            // cannot access, so each of these cases is reported as not found.
            if (!File.Exists(fileName))
            {
                LogAndThrow(new FileNotFoundException("The specified file could not be found", fileName));
            }
        }

        /// <summary> Require an argument be within an expected range. </summary>
        /// <param name="outOfRange"> Indicates if the value in question is out of range. </param>
        /// <param name="argumentName"> Name of the argument. </param>
        /// <exception cref="ArgumentOutOfRangeException"> value is out of range.</exception>
        [AssertionMethod]
        public static void ThrowIfArgumentOutOfRange([AssertionCondition(AssertionConditionType.IS_FALSE)] bool outOfRange, string argumentName)
        {
            // The caller computes the range test and passes true when the value is out of range.
            // The analyzer annotation expects false.
            if (outOfRange)
            {
                LogAndThrow(new ArgumentOutOfRangeException(argumentName, "Value out of range."));
            }
        }

        /// <summary> Require argument valid. </summary>
        /// <param name="invalid"> Indicates if the value in question is invalid. </param>
        /// <param name="argumentName"> Name of the argument. </param>
        /// <param name="message">  The message. </param>
        /// <exception cref="ArgumentException"> value is invalid.</exception>
        [AssertionMethod]
        public static void ThrowArgumentException([AssertionCondition(AssertionConditionType.IS_FALSE)] bool invalid, string argumentName, [Localizable(false)] string message)
        {
            // This throws only when invalid is true. The message is passed through unchanged and
            // is not localized.
            if (invalid)
            {
                LogAndThrow(new ArgumentException(message, argumentName));
            }
        }

        /// <summary> Raise an invalid operation error. </summary>
        /// <param name="message"> The message. </param>
        /// <exception cref="InvalidOperationException"> operation invalid.</exception>
        [TerminatesProgram]
        public static void ThrowInvalidOperation([Localizable(false)] string message)
        {
            // Marked as terminating, so analyzers treat code after this call as unreachable. Keep
            // this throw unconditional.
            LogAndThrow(new InvalidOperationException(message));
        }

        /// <summary> Throw the exception. </summary>
        /// <param name="exception"> the exception.</param>
        /// <exception cref="Exception"> the given exception.</exception>
        private static void LogAndThrow(Exception exception)
        {
            // Despite the name, nothing is logged here. The exception is rethrown unchanged.
            throw exception; ////NOSONAR.
        }

        /// <summary> Attribute to indicate validated not null. </summary>
        [AttributeUsage(AttributeTargets.Parameter)]
        private sealed class ValidatedNotNullAttribute : Attribute
        {}
    }
}

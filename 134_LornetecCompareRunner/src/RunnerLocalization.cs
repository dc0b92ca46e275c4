/*
 * User-facing error texts for failed, timed-out or cancelled compare processes, kept as constants
 * except the timeout message, which takes the elapsed time.
 */
using System;

namespace Lornetec.CompareRunner
{
    public static class RunnerLocalization
    {
        /// <summary>
        /// This is not an interpolated string, so the doubled braces around the contact token stay
        /// in the text as written.
        /// </summary>
        public const string ProcessNotRespondingErrorMsg =
            "Lornetec Desktop couldn’t launch the comparison because an unknown error occurred.\n\n" +
            "Please contact us at\n" +
            "{{CONTACT_PLACEHORDER}} for help.";

        public const string ProcessExceptionShortErrorMsg =
            "We can't compare the given files.";
        public const string ProcessCantBeStartedErrorMsg =
            "Lornetec Desktop was not able to start a compare process due to unknown reason. \n\n" +
            " Please contact your administrator. \n\n" +
            " If you need more assistant, please contact us at\n{{CONTACT_PLACEHORDER}}.";

        /// <summary>
        /// The TimeSpan is inserted in its default format, so 90 seconds reads as "00:01:30".
        /// </summary>
        public static string ProcessTimeoutErrorMsg(TimeSpan timeSpan)
        {
            // The \n sequences inside sentences are fixed line breaks in the message.
            return $"The comparison has timed out after {timeSpan}.\n\n" +
                   $"This is most likely due to the documents\nbeing too long or complex. Lornetec\n" +
                   $"Desktop is limited by your computer’s RAM\ncapacity and processing speed.";
        }

        public const string ProcessesCancelledErrorMsg =
            "Process was cancelled.";
    }
}

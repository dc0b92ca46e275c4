/*
 * Holds one analytic event: a title, string properties, numeric metrics, an optional friendly
 * message and the local time at which it was constructed. Everything is set once in the
 * constructor and exposed read-only, but the dictionaries are kept by reference, so changes the
 * caller makes later still show through.
 */
using System;
using System.Collections.Generic;

namespace Lornetec.ExceptionHandling
{
    public class LoggingDto
    {
        private readonly string _title;
        private readonly DateTime _issueDate;
        private readonly IDictionary<string, string> _properties;
        private readonly IDictionary<string, double> _metrics;
        private readonly string _friendlyMessage;

        public LoggingDto(string analyticName, IDictionary<string, string> properties = null,
            IDictionary<string, double> metrics = null, string friendlyMessage = null)
        {
            _title = analyticName;
            // Missing dictionaries are replaced with empty ones, so Properties and Metrics are
            // never null.
            _properties = properties ?? new Dictionary<string, string>();
            _metrics = metrics ?? new Dictionary<string, double>();
            _issueDate = DateTime.Now;
            _friendlyMessage = friendlyMessage;
        }

        public string Title => _title;

        public DateTime IssueDate => _issueDate;

        public IDictionary<string, string> Properties => _properties;

        public IDictionary<string, double> Metrics => _metrics;

        public string FriendlyMessage => _friendlyMessage;
    }
}

/*
 * Immutable description of one handled request (name, start, duration, result code, success flag)
 * that AggregateMonitoring.CaptureRequest passes to every processor.
 */
using System;

namespace Lornetec.Monitoring
{
    public class RequestData
    {
        private readonly string _name;
        private readonly DateTimeOffset _startTime;
        private readonly TimeSpan _duration;
        private readonly string _code;
        private readonly bool _isSuccess;

        public string Name => _name;
        public DateTimeOffset StartTime => _startTime;
        public TimeSpan Duration => _duration;
        public string Code => _code;

        public bool IsSuccess => _isSuccess;

        /// <summary>
        /// All values are fixed here; there are no setters, so a RequestData cannot change after it
        /// is passed on.
        /// </summary>
        public RequestData(string name, DateTimeOffset startTime, TimeSpan duration, string code, bool isSuccess)
        {
            _name = name;
            _startTime = startTime;
            _duration = duration;
            _code = code;
            _isSuccess = isSuccess;
        }
    }
}

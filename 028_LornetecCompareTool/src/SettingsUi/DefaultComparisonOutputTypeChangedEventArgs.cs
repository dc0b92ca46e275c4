/*
 * Event data that carries the ComparisonOutput chosen as the new default comparison output. The
 * value is set once in the constructor and is only read afterwards.
 */
using System;
using Lornetec.CompareRunner;

namespace Lornetec.CompareTool.SettingsUi
{
    public class DefaultComparisonOutputTypeChangedEventArgs : EventArgs
    {
        private readonly ComparisonOutput _output;

        public DefaultComparisonOutputTypeChangedEventArgs(ComparisonOutput newOutput)
        {
            _output = newOutput;
        }

        public ComparisonOutput NewOutput
        {
            get
            {
                return _output;
            }
        }
    }
}

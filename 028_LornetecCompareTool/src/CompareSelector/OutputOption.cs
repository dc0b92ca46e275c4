/*
 * Wraps one ComparisonOutput as a bindable dropdown item whose enabled state and tooltip raise
 * change notifications. Identity is the wrapped output alone, so lists and lookups treat two
 * instances for the same output as one item.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Lornetec.CompareRunner;
using Lornetec.WPF.Xaml;

using System;

namespace Lornetec.CompareTool.CompareSelector
{
    public class OutputOption : ObservableRecipient, IConditionalItem,
        IEquatable<OutputOption>
    {
        private readonly ComparisonOutput comparisonOutput;
        private readonly string displayValue;
        private bool isEnabled;
        private string toolTip;

        public OutputOption(ComparisonOutput comparisonOutput)
        {
            // New options start enabled.
            this.isEnabled = true;
            this.comparisonOutput = comparisonOutput;
            // The init accessor can be used from the constructor; afterwards the display text
            // stays the output's ToString() value.
            this.DisplayValue = comparisonOutput.ToString();
        }

        public ComparisonOutput ComparisonOutput { get { return this.comparisonOutput; } }

        public string DisplayValue { get { return this.displayValue; } init { this.displayValue = value; } }

        public bool IsEnabled { get { return this.isEnabled; } set { this.SetProperty(ref this.isEnabled, value); } }

        // Tooltip for the dropdown item.
        public string ToolTip { get { return this.toolTip; } set { this.SetProperty(ref this.toolTip, value); } }

        // Two options are equal when they name the same output.
        public bool Equals(OutputOption? other)
        {
            // A null other gives false, because the lifted comparison with null is false.
            return this.ComparisonOutput == other?.ComparisonOutput;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as OutputOption);
        }

        public override int GetHashCode()
        {
            // Consistent with Equals: equal outputs give the same integer.
            return (int)this.ComparisonOutput;
        }
    }
}

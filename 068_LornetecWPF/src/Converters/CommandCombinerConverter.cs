/*
 * Merges several bound commands into one SafeCommand that always reports it can execute.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;

namespace Lornetec.WPF.Converters
{
	[ValueConversion(typeof(ICommand), typeof(SafeCommand))]
	public class CommandCombinerConverter : IMultiValueConverter
	{
		public object? Convert(object?[]? values, Type targetType, object? parameter, CultureInfo culture)
		{
			return new SafeCommand(obj =>
			{
				// At execution, each bound ICommand whose CanExecute accepts the parameter runs,
				// in binding order; values that are not commands are skipped.
				foreach (var cmd in values!.OfType<ICommand>().Where(command => command.CanExecute(obj)))
					cmd.Execute(obj);
			}, _ => true);
		}

		public object?[] ConvertBack(object? value, Type[] targetTypes, object? parameter, CultureInfo culture)
			=> throw new NotImplementedException();
	}
}

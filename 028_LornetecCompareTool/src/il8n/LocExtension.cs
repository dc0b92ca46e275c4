/*
 * XAML markup extension that yields a one-way binding to the indexer of a shared StringLocalizer,
 * using the key given in markup as the index.
 */
using System.Windows.Data;
using System.Windows.Markup;
using Lornetec.Culture.il8n;

namespace Lornetec.CompareTool.il8n;

public class LocExtension : MarkupExtension
{
    private static readonly StringLocalizer Loc = new();
    private string Key { get; }

    public LocExtension(string key)
    {
        Key = key;
    }

    public override object ProvideValue(IServiceProvider serviceProvider) =>
        new Binding($".[{Key}]")
        {
            Source = Loc,
            Mode = BindingMode.OneWay,
        }.ProvideValue(serviceProvider);
}

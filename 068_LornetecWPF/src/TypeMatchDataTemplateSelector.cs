using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

using Markup = System.Windows.Markup;


namespace Lornetec.WPF
{
    /// <summary>
    ///     Produces a <c>DataTemplate</c> for the most specific DataType possible, in descending order.
    ///     A type matches those for any assignable literal, or base type.
    /// 
    ///     One or more <c>DataTemplate</c> with <c>DataTemplate.DataType</c> must be specified, and
    ///     they must all be types or base types.
    /// 
    ///     If nothing matches, the first <c>DataTemplate</c> is returned and a run-time issue is raised.
    ///     Should this exception occur, it indicates that fallback behavior attempted precedence, however unlikely
    ///     that may be.
    /// 
    ///     Unless <c>x:Shared</c> is set to false on one or more active <c>DataTemplates</c>, consider adding a
    ///     fallback as the first type, creating a <c>DataTemplate</c> for it, and setting <c>x:Shared</c> to
    ///     <c>false</c> on it.
    /// </summary>
    [Markup.ContentProperty(nameof(DataTemplates))]
    public class TypeMatchDataTemplateSelector : DataTemplateSelector
    {
        private readonly List<DataTemplate> _dataTemplates;
        public List<DataTemplate> DataTemplates
        {
            get
            {
                return _dataTemplates;
            }
        }

        public TypeMatchDataTemplateSelector()
        {
            _dataTemplates = new List<DataTemplate>();
        }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item == null ||
                !DataTemplates.Any()
            )
            {
                return null;
            }
            Type itemType = item.GetType();
            // Templates whose DataType is not a Type, such as a string or unset value, are dropped
            // here.
            var candidates = DataTemplates
                .Select(dt => dt.DataType as Type)
                .ToList()
                .WhereNotNull()
                .Where(dt => dt.IsAssignableFrom(itemType))
                .ToList();
            if (!candidates.Any())
            {
                // The assertion runs on a separate thread so a failing check does not block or
                // break template selection on the UI thread.
                SafetyUtils.StartThreadWithExceptionCatching(
                    () =>
                    {
                        Assert.That(
                            false,
                            "TypeMatchDataTemplateSelector was unable to find a match. This is not fatal, but you've probably done something wrong.\n\nDid you forget to use {x:Type ...} in DataTemplate.DataType?"
                        );
                    }
                );
                return DataTemplates.First();
            }
            // Keeps whichever candidate is more derived; with Object and a subclass as candidates,
            // the subclass wins. Unrelated interface matches keep the earlier one in list order.
            Type bestMatch = candidates.Aggregate(
                (currentBest, next) => currentBest.IsAssignableFrom(next) ? next : currentBest
            );
            // With several templates sharing the best DataType, the first one listed is used.
            return DataTemplates.First(dt => Equals(dt.DataType, bestMatch));
        }
    }
}

/*
 * Lets the three path types be read from and written as plain text through a TypeConverter. The
 * base class handles string checks and ToString output, and each sealed subclass supplies FromText
 * with its type's own constructor or parser. Other source and destination types fall through to
 * TypeConverter's defaults.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Lornetec.Utilities.NetStandard.Files
{
    /// <summary>
    /// Converts a path type to and from its text, so serializers that honour type converters
    /// (Newtonsoft.Json, which carries the runner's requests and responses) write a path as a string.
    /// </summary>
    public abstract class PathTextConverter<T> : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) =>
            sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType) =>
            destinationType == typeof(string) || base.CanConvertTo(context, destinationType);

        /// <summary>
        /// Only a string value reaches FromText; anything else goes to the base, which by default
        /// throws NotSupportedException.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) =>
            value is string text ? FromText(text) : base.ConvertFrom(context, culture, value);

        /// <summary>
        /// Writing uses ToString, so a value survives a round trip only when FromText reads that
        /// same text back.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) =>
            destinationType == typeof(string) && value is T ? value.ToString() : base.ConvertTo(context, culture, value, destinationType);

        protected abstract T FromText(string text);
    }

    public sealed class FilePathTextConverter : PathTextConverter<FilePath>
    {
        protected override FilePath FromText(string text) => new FilePath(text);
    }

    public sealed class FileNameTextConverter : PathTextConverter<FileName>
    {
        /// <summary>
        /// Unlike the other two converters, this one goes through FileName.Parse instead of a
        /// constructor.
        /// </summary>
        protected override FileName FromText(string text) => FileName.Parse(text);
    }

    public sealed class DirectoryTextConverter : PathTextConverter<Directory>
    {
        protected override Directory FromText(string text) => new Directory(text);
    }
}

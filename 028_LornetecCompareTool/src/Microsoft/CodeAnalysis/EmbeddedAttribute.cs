/*
 * Empty sealed marker attribute that the compiler recognizes by its full name.
 */
using System;

namespace Microsoft.CodeAnalysis;

internal sealed class EmbeddedAttribute : Attribute;

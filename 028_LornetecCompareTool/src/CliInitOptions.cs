/*
 * Two named choices, User and System, for command-line initialization.
 */
using System.Reflection;

namespace Lornetec.CompareTool;

[Obfuscation]
internal enum CliInitOptions
{
    User,
    System
}

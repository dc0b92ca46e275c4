/*
 * Declares an empty message class whose type alone signals closing.
 */
using System.Windows;

namespace Lornetec.CompareTool.CompareSelector.MultipleFilesInputs;

public class CloseSelectFromMultipleFilesWindowMessage
{ }

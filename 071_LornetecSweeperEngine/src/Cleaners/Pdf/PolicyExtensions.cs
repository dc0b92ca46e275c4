using Lornetec.PDF.Qpdf;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Pdf
{
    internal static class PolicyExtensions
    {
        /// <summary>
        /// Carries out the policy's action for one entry of a PDF dictionary and records it:
        /// Preserve keeps the key, StringReplace writes the replacement text as the key's value,
        /// and every other action removes the key.
        /// </summary>
        public static void Apply(this IPolicy policy, QPdfDict dict, string key, MetadataEntry entry, FileCleaningBuilder report)
        {
            var action = policy.GetAction(report.Path, entry);
            switch (action)
            {
                case CleaningAction.Preserve:
                    break;
                case CleaningAction.StringReplace replace:
                    dict.ReplaceKey(key, replace.Value);
                    break;
                default:
                    dict.RemoveKey(key);
                    break;
            }

            report.Add(entry, action);
        }
    }
}

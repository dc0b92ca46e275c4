/*
 * Keeps outline titles and attachment names unique while a bundle outline is built. A container
 * adds each child at the builder's top level or under its parent node. WithParent yields a
 * container for a nested level that shares the same builder and both dedupers, so uniqueness holds
 * across the whole outline rather than per level.
 */
using Lornetec.PDF.Qpdf.Models;
using Lornetec.Utilities.NetStandard.Files;
using System.Collections.Generic;

namespace Lornetec.Sweeper.Engine
{
    internal sealed class BundleContainer
    {
        private readonly QPdfOutlineBuilder? builder;
        private readonly QPdfOutlineNode? parent;

        private readonly TitleDeduper titles;
        private readonly TitleDeduper attachments;

        public BundleContainer(
            QPdfOutlineBuilder? builder,
            TitleDeduper titles,
            TitleDeduper attachments
        )
        {
            this.builder = builder;
            parent = null;
            this.titles = titles;
            this.attachments = attachments;
        }

        private BundleContainer(
            QPdfOutlineBuilder? builder,
            QPdfOutlineNode? parent,
            TitleDeduper titles,
            TitleDeduper attachments
        )
        {
            this.builder = builder;
            this.parent = parent;
            this.titles = titles;
            this.attachments = attachments;
        }

        public BundleContainer WithParent(QPdfOutlineNode parent)
        {
            return new BundleContainer(builder, parent, titles, attachments);
        }

        public QPdfOutlineNode AddChild(string title, int? pageIndex)
        {
            var deduped = titles.Resolve(title);
            return parent is not null
                ? parent.AddChild(deduped, pageIndex)
                : builder!.AddChild(deduped, pageIndex);
        }

        public string UniqueAttachmentName(string name)
        {
            return attachments.Resolve(name);
        }
    }

    internal sealed class TitleDeduper
    {
        /// <summary>
        /// Uses the default ordinal, case-sensitive string comparison, so "Report" and "report"
        /// both count as new.
        /// </summary>
        private readonly HashSet<string> seen = new();

        public string Resolve(string title)
        {
            var unique = title;

            var counter = 1;
            // Add returns false for a name already taken, so the loop retries with suffix 1, 2,
            // and so on, always applied to the original title, until an untaken name is recorded.
            while (!seen.Add(unique))
            {
                unique = FileName.Parse(title).WithDuplicateSuffix(counter++).ToString();
            }

            return unique;
        }
    }
}

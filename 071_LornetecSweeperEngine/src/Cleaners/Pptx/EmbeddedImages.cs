/*
 * Walks the part graph of a presentation package depth-first and hands each embedded image whose
 * file extension the dispatching cleaner supports to that cleaner as a child file. Scan only
 * reports what the cleaner finds in each image. Clean replaces each image part's content with the
 * stream the cleaner returns. Both share one visited set per call, so each part URI is handled at
 * most once, and image parts are never descended into.
 */
using DocumentFormat.OpenXml.Packaging;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Lornetec.Sweeper.Engine.Cleaners.Pptx
{
    internal sealed class EmbeddedImages:IStep
    {
        /// <summary>
        /// Delegate that scans or cleans an image by its extension; its SupportedExtensions also
        /// decides which images are touched at all.
        /// </summary>
        private readonly IDispatchingCleaner Cleaner;
        private readonly Config Config;

        public EmbeddedImages(IDispatchingCleaner cleaner, Config config)
        {
            Cleaner = cleaner;
            Config = config;
        }

        public  void Scan(PresentationDocument doc, FileScanBuilder report)
        {
            // One set serves every top-level part, so a part reachable from several parents is
            // handled once rather than once per parent.
            var visited = new HashSet<Uri>();
            foreach (var idPartPair in doc.Parts)
            {
                Scan(idPartPair.OpenXmlPart, report, visited);
            }
        }

        public void Clean(IPolicy policy, PresentationDocument doc, FileCleaningBuilder report)
        {
            var visited = new HashSet<Uri>();
            foreach (var idPartPair in doc.Parts)
            {
                Clean(idPartPair.OpenXmlPart, report, visited);
            }
        }

        private void Scan(OpenXmlPart part, FileScanBuilder builder, HashSet<Uri> visited)
        {
            // HashSet.Add returns false for a URI already seen, which also stops the walk from
            // looping on relationships that lead back to an earlier part.
            if(!visited.Add(part.Uri))
            {
                return;
            }

            if(part is ImagePart img)
            {
                // The extension comes from the part's URI path, for example
                // "/ppt/media/image1.png", and images of unsupported types are skipped without any
                // report entry.
                var filename = (Utilities.NetStandard.Files.FilePath)part.Uri.OriginalString;
                if (!Cleaner.SupportedExtensions.Contains(filename.Extension))
                {
                    return;
                }
                using (var stream = img.GetStream())
                {
                    // The image is reported under the presentation's path, with its in-package
                    // name as the child file name.
                    Cleaner.ScanChild(Config, builder.Report, builder.Path, filename, stream.AsSeekable());
                }
                return;
            }

            foreach (var idPartPair in part.Parts)
            {
                Scan(idPartPair.OpenXmlPart, builder, visited);
            }
        }

        private void Clean(OpenXmlPart part, FileCleaningBuilder builder, HashSet<Uri> visited)
        {
            if(!visited.Add(part.Uri))
            {
                return;
            }
            if(part is ImagePart img)
            {
                var filename = (Utilities.NetStandard.Files.FilePath)part.Uri.OriginalString;
                if (!Cleaner.SupportedExtensions.Contains(filename.Extension))
                {
                    return;
                }

                byte[] data;
                using (var stream = img.GetStream())
                {
                    // The whole image is buffered and its read stream disposed before FeedData
                    // rewrites the same part.
                    data = stream.ReadFully();
                }
                using (var embedded = new MemoryStream(data))
                using (var clean = Cleaner.CleanChild(Config, builder.Report, builder.Path, filename, embedded))
                {
                    // FeedData overwrites the part's data with the cleaned stream, which is
                    // disposed right after.
                    img.FeedData(clean);
                }
                return;
            }

            foreach (var idPartPair in part.Parts)
            {
                Clean(idPartPair.OpenXmlPart, builder, visited);
            }
        }
    }
}

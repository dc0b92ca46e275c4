/*
 * Converts presentations with Aspose.Slides into an unencrypted PPTX, a PDF, or a new PPTX holding
 * chosen slides. Every method first calls the shared activator so the license is registered before
 * the library is used. All loading and saving goes through PresentationLoader, whose single lock
 * serializes those steps with other conversions in the process. Cancellation is checked between
 * steps, and during PDF export it is also checked inside the save through a progress callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Aspose.Slides;
using Aspose.Slides.Export;
using Lornetec.Docx.Common;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Aspose.Slides
{
    public class AsposePptxConverter: IOfficeFileConverter
    {
        /// <summary>
        /// Activate registers the license only once, so calling it at the start of every method
        /// costs little after the first time.
        /// </summary>
        private readonly SlidesActivator _activator;
        public AsposePptxConverter(SlidesActivator activator)
        {
            _activator = activator;
        }
        /// <summary>
        /// Produces an unencrypted PPTX at outputFilePath, copying the input untouched when it
        /// already is one and otherwise loading it with the password and resaving it.
        /// </summary>
        public void Validate(string originalFilePath, string outputFilePath, string password, CancellationToken? cancellationToken = null)
        {
            CancellationToken ct = cancellationToken ?? CancellationToken.None;
            try
            {
                _activator.Activate();
                ct.ThrowIfCancellationRequested();
                var inputPath = (Utilities.NetStandard.Files.FilePath)originalFilePath;
                IPresentationInfo presentationInfo = PresentationFactory.Instance.GetPresentationInfo(originalFilePath);
                var noNeedToConvert = inputPath.Extension == Utilities.NetStandard.Files.FileExtension.Pptx &&
                                      !presentationInfo.IsEncrypted;
                if (noNeedToConvert)
                {
                    // File.Copy does not overwrite here, so an existing file at outputFilePath
                    // makes this throw IOException.
                    File.Copy(originalFilePath, outputFilePath);
                    return;
                }

                var loadFrom = (Utilities.NetStandard.Files.FilePath)originalFilePath;
                var loadOptions = new LoadOptions
                {
                    Password = password.NullIfEmpty()
                };
                using (var presentation = PresentationLoader.ThreadSafeLoad(loadFrom, loadOptions))
                {
                    ct.ThrowIfCancellationRequested();
                    presentation.ProtectionManager.RemoveEncryption();
                    PresentationLoader.ThreadSafeSave(presentation, outputFilePath, SaveFormat.Pptx);
                }
            }
            catch (global::Aspose.Slides.InvalidPasswordException)
            {
                // Only Aspose's password error is translated into the library's own exception
                // type; other failures, including cancellation, propagate unchanged.
                throw new Lornetec.Docx.Common.InvalidPasswordException("Invalid password.");
            }
        }

        public void ConvertFileToPdf(string originalFilePath, string outputPdfFilePath, string password = null)
        {
            ConvertFileToPdf(originalFilePath, outputPdfFilePath, password, CancellationToken.None);
        }

        public void ConvertFileToPdf(string originalFilePath, string outputPdfFilePath, string password,
            CancellationToken cancellationToken)
        {
            _activator.Activate();
            cancellationToken.ThrowIfCancellationRequested();
            
            var loadFrom = (Utilities.NetStandard.Files.FilePath)originalFilePath;
            var loadOptions = new LoadOptions
            {
                Password = password.NullIfEmpty()
            };
            using (var presentation = PresentationLoader.ThreadSafeLoad(loadFrom, loadOptions))
            {
                // ShowHiddenSlides puts hidden slides into the PDF too, and the callback throws
                // OperationCanceledException from inside the save once the token is cancelled.
                var saveOptions = new PdfOptions()
                {
                    ShowHiddenSlides = true,
                    ProgressCallback = new CancelOnProgress(cancellationToken)
                };

                PresentationLoader.ThreadSafeSave(presentation, outputPdfFilePath, SaveFormat.Pdf, saveOptions);
            }
        }

        /// <summary>
        /// Builds a new PPTX from the slides at slideIndices in the given order; duplicate indices
        /// give duplicate slides, so [2, 0, 2] yields source slides three, one and three.
        /// </summary>
        public void ExtractSlidesToPptx(string sourcePath, int[] slideIndices, string outputPath, string password = null)
        {
            _activator.Activate();

            var loadFrom = (Utilities.NetStandard.Files.FilePath)sourcePath;
            var loadOptions = new LoadOptions
            {
                Password = password.NullIfEmpty()
            };

            using (var sourcePresentation = PresentationLoader.ThreadSafeLoad(loadFrom, loadOptions))
            using (var destPresentation = PresentationLoader.Create())
            {
                // Remove the default empty slide from new presentation
                if (destPresentation.Slides.Count > 0)
                {
                    // A new presentation starts with one blank slide, and removing it leaves only
                    // the requested slides.
                    destPresentation.Slides.RemoveAt(0);
                }

                // Track which master slides we've added to avoid duplicates
                var addedMasters = new Dictionary<IMasterSlide, IMasterSlide>();

                foreach (var slideIndex in slideIndices)
                {
                    // Each index is checked when it is reached, so a bad index throws before
                    // anything is saved and no output file is written.
                    if (slideIndex < 0 || slideIndex >= sourcePresentation.Slides.Count)
                    {
                        throw new ArgumentOutOfRangeException(nameof(slideIndices),
                            $"Slide index {slideIndex} is out of range. Presentation has {sourcePresentation.Slides.Count} slides.");
                    }

                    var sourceSlide = sourcePresentation.Slides[slideIndex];

                    // Clone the master slide if we haven't already
                    if (!addedMasters.ContainsKey(sourceSlide.LayoutSlide.MasterSlide))
                    {
                        var clonedMaster = destPresentation.Masters.AddClone(sourceSlide.LayoutSlide.MasterSlide);
                        addedMasters[sourceSlide.LayoutSlide.MasterSlide] = clonedMaster;
                    }

                    // Add the slide to destination
                    destPresentation.Slides.AddClone(sourceSlide);
                }

                // Copy slide size from source
                destPresentation.SlideSize.SetSize(sourcePresentation.SlideSize.Size.Width,
                    sourcePresentation.SlideSize.Size.Height, SlideSizeScaleType.DoNotScale);

                destPresentation.ProtectionManager.RemoveEncryption();

                PresentationLoader.ThreadSafeSave(destPresentation, outputPath, SaveFormat.Pptx);
            }
        }
    }
}

/*
 * Opens presentations through the shared PresentationLoader lock and writes them out in one of
 * three forms: a PPTX without encryption, a PDF, or a new PPTX built from chosen slides. Each
 * operation starts by calling the injected activator, then loads the file with an optional
 * password. Validate skips loading entirely for an unencrypted .pptx and copies the bytes instead.
 * For other inputs it maps the library's wrong-password exception onto the project's own exception
 * type. Cancellation is checked between steps and, during PDF export, through a progress callback.
 */
using Aspose.Slides;
using Aspose.Slides.Export;
using Lornetec.Docx.Common;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;

// ReSharper disable once CheckNamespace

namespace Lornetec.Aspose.Slides;

public class AsposePptxConverter : IOfficeFileConverter
{
    /// <summary>
    /// Activation runs at the start of every operation, before any file is read.
    /// </summary>
    private readonly SlidesActivator _activator;

    public AsposePptxConverter(SlidesActivator activator)
    {
        _activator = activator;
    }

    public void Validate(
        string originalFilePath,
        string outputFilePath,
        string password,
        CancellationToken? cancellationToken = null)
    {
        // A null token becomes None, so the later checks never cancel.
        var ct = cancellationToken ?? CancellationToken.None;

        try
        {
            _activator.Activate();
            ct.ThrowIfCancellationRequested();

            var originalPath = (FilePath)originalFilePath;

            // The file's info is read without a full load, and its IsEncrypted flag decides
            // whether a plain copy is enough.
            var info = PresentationFactory.Instance.GetPresentationInfo(originalFilePath);
            if (originalPath.Extension == FileExtension.Pptx && !info.IsEncrypted)
            {
                // File.Copy without an overwrite flag throws if outputFilePath already exists.
                File.Copy(originalFilePath, outputFilePath);
                return;
            }

            var convertPath = (FilePath)originalFilePath;
            // The password goes through NullIfEmpty before loading, in the same way in all three
            // operations.
            var loadOptions = new LoadOptions { Password = password.NullIfEmpty() };
            using Presentation presentation = PresentationLoader.ThreadSafeLoad(convertPath, loadOptions);
            ct.ThrowIfCancellationRequested();
            // Encryption is removed before saving, so the output opens without a password. Inputs
            // that are not .pptx are also resaved as PPTX here.
            presentation.ProtectionManager.RemoveEncryption();
            PresentationLoader.ThreadSafeSave(presentation, outputFilePath, SaveFormat.Pptx);
        }
        catch (global::Aspose.Slides.InvalidPasswordException)
        {
            // Callers see the project's own exception type rather than the library's.
            throw new Docx.Common.InvalidPasswordException("Invalid password.");
        }
    }

    /// <summary>
    /// This overload passes CancellationToken.None, so the export cannot be cancelled.
    /// </summary>
    public void ConvertFileToPdf(
        string originalFilePath, string outputPdfFilePath, string? password = null)
        => ConvertFileToPdf(originalFilePath, outputPdfFilePath, password, CancellationToken.None);

    public void ConvertFileToPdf(
        string originalFilePath, string outputPdfFilePath, string? password, CancellationToken cancellationToken)
    {
        _activator.Activate();
        cancellationToken.ThrowIfCancellationRequested();
        FilePath convertPath = (FilePath)originalFilePath;
        var loadOptions = new LoadOptions { Password = password.NullIfEmpty() };
        using Presentation presentation = PresentationLoader.ThreadSafeLoad(convertPath, loadOptions);
        // Hidden slides are included in the PDF. The callback throws from inside the save once the
        // token is cancelled.
        var pdfOptions = new PdfOptions
        {
            ShowHiddenSlides = true,
            ProgressCallback = new CancelOnProgress(cancellationToken)
        };

        PresentationLoader.ThreadSafeSave(presentation, outputPdfFilePath, SaveFormat.Pdf, pdfOptions);
    }

    [SuppressMessage("ReSharper", "BadListLineBreaks")]
    public void ExtractSlidesToPptx(
        string sourcePath, int[] slideIndices, string outputPath, string? password = null)
    {
        _activator.Activate();
        FilePath path = (FilePath)sourcePath;
        var loadOptions = new LoadOptions { Password = password.NullIfEmpty() };
        using var sourcePresentation = PresentationLoader.ThreadSafeLoad(path, loadOptions);
        using var presentation = new Presentation();
        // Aspose requires we create a new presentation and then _remove_ its initial slide, to initialize
        //      correctly.
        if (presentation.Slides.Count > 0)
        {
            presentation.Slides.RemoveAt(0);
        }

        // Slides need their masters to exist within the presentation as well, but only one instance for
        //      all slides which share a master, so to ensure we don't clone the master multiple times
        //      when we add slides, we track which source masters have already been cloned.
        var usedLayouts = new Dictionary<IMasterSlide, IMasterSlide>();
        foreach (int slideIndex in slideIndices)
        {
            // Each index is checked when it is reached. For a 3-slide source, 3 or -1 throws, and
            // nothing is saved even if earlier slides were already cloned.
            if (slideIndex < 0 || slideIndex >= sourcePresentation.Slides.Count)
            {
                throw new ArgumentOutOfRangeException(
                    nameof(slideIndices), 
                        $"Slide index {slideIndex} is out of range. " +
                            $"Presentation has {sourcePresentation.Slides.Count} slides.");
            }

            var slide = sourcePresentation.Slides[slideIndex];
            // The dictionary is keyed by source master, so a master shared by several requested
            // slides, or by a repeated index, is cloned only once. A repeated index still adds its
            // slide again.
            if (!usedLayouts.ContainsKey(slide.LayoutSlide.MasterSlide))
            {
                var clonedMaster = presentation.Masters.AddClone(slide.LayoutSlide.MasterSlide);
                usedLayouts[slide.LayoutSlide.MasterSlide] = clonedMaster;
            }

            // Slides are appended in the order given, so indices [2, 0] put source slide 2 first.
            presentation.Slides.AddClone(slide);
        }

        // The source slide dimensions are copied without rescaling content. With an empty index
        // array the saved file has this size but no slides.
        presentation.SlideSize.SetSize(sourcePresentation.SlideSize.Size.Width, 
                sourcePresentation.SlideSize.Size.Height,
                SlideSizeScaleType.DoNotScale);

        presentation.ProtectionManager.RemoveEncryption();
        PresentationLoader.ThreadSafeSave(presentation, outputPath, SaveFormat.Pptx);
    }
}

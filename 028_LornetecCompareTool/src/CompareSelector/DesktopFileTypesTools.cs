/*
 * Decides which file paths and extensions the desktop compare selector accepts. Document types are
 * always accepted, and image types are added only when the licence callback reports OCR enabled
 * and the last option passed to UpdateOcrMode is not No.
 */
using System;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.CompareSelector.Messages;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.DocumentPreparation;
using Lornetec.Dms.InputFile;
using Lornetec.ExceptionHandling;
using Lornetec.Identity;
using Lornetec.Utilities.NetStandard.Extensions;
using JetBrains.Annotations;
using log4net;

namespace Lornetec.CompareTool.CompareSelector
{
	public class DesktopFileTypesTools : Utilities.NetFramework.IExtensionProvider
	{
		private static readonly ILog log = LogManager.GetLogger(typeof(DesktopFileTypesTools));

		private readonly Func<LicensedFeatures> licensedFeatures;

		private OcrUiOption ocrOptionUi;

		public DesktopFileTypesTools(Func<LicensedFeatures> licensedFeatures)
		{
			this.licensedFeatures = licensedFeatures;
		}

		public void UpdateOcrMode(OcrUiOption ocrUiOption)
		{
			ocrOptionUi = ocrUiOption;
		}

		/// <summary>
		/// This is evaluated on every read, so a licence change takes effect without a new
		/// instance; before any UpdateOcrMode call the option field holds the enum's default value.
		/// </summary>
		public bool CanLoadImages => licensedFeatures().OcrEnabled && ocrOptionUi != OcrUiOption.No;

		public bool IsFileSupported(string filePath)
		{
			return filePath.IsSupportedDocument() || (CanLoadImages && filePath.IsSupportedImage());
		}

		public bool ShouldBeProcessedByOcr(string fileExtension, bool? isFileEmpty)
		{
			// Image extensions go to OCR whether or not CanLoadImages is true. A PDF goes to OCR
			// only when isFileEmpty is exactly true; null and false both keep it on the normal
			// path.
			return fileExtension.ExtensionIsSupportedImage()
			       || (fileExtension.ExtensionIsPdf() && isFileEmpty == true);
		}

		public System.Collections.Generic.IEnumerable<string> SupportedExtensions()
		{
			return CanLoadImages
				? FileExtensions.SupportedDocumentExtensions.Concat(FileExtensions.SupportedImageExtensions)
				: FileExtensions.SupportedDocumentExtensions;
		}
	}
}

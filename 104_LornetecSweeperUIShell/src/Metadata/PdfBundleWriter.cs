/*
 * Merges the source files of a batch of export targets into one PDF written to savePath. Each
 * source is opened for reading and paired with a path built from its export name. The pairs go to
 * PdfBundleEngine.Bundle with the converter, password resolver, options and an optional progress
 * adapter. The returned bundle stream is copied into a newly created file, and the engine's issues
 * are returned. Every source stream opened is disposed in the finally block, whether bundling
 * succeeds or throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lornetec.Sweeper.Engine;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.Sweeper.UI.Shell.Metadata;

/// <summary>
/// Merges a batch's converted outputs into one PDF - the default PDF export. One
/// outline entry per file.
/// </summary>
internal sealed class PdfBundleWriter : IPdfBundleWriter
{
    public PdfBundleWriter( IDocumentToPdfConverter converter ) => _converter = converter;

    public IReadOnlyList< IssueItem > Write
    (
        IReadOnlyList< ExportTarget > targets
      , string                        savePath
      , FileName                      outputName
      , BundleOptions                 options
      , IPasswordResolver             passwords
      , Action< int, int >?           onProgress = null
    )
    {
        // Holds each opened stream so the finally block can dispose it, even when a later
        // File.Open throws part-way through the loop.
        var streams = new List< Stream >( targets.Count );

        try
        {
            var inputs = new List< (FilePath outputPath, Stream stream) >( targets.Count );

            foreach ( var target in targets )
            {
                // Shared access, so a file another writer holds open can still
                // be read.
                var stream = File.Open( (string) target.Source
                                      , FileMode.Open
                                      , FileAccess.Read
                                      , FileShare.ReadWrite );

                // Registered right after opening, before anything else for this target can throw,
                // so cleanup never misses it.
                streams.Add( stream );

                // The export name is what the outline shows.
                inputs.Add( ( new FilePath( target.ExportName.ToString() ), stream ) );
            }

            // Adapts EngineProgress reports to the caller's (current, total) callback. Progress<T>
            // raises them on the synchronization context captured here. With no callback, null is
            // passed on.
            var progress = onProgress is null
                               ? null
                               : new Progress< EngineProgress >
                                 ( p => onProgress( p.Current, p.Total ) );

            // The middle tuple element is discarded.
            var ( bundle, _, issues ) = PdfBundleEngine.Bundle
                                        (
                                            _converter
                                          , passwords
                                          , progress
                                          , outputName
                                          , inputs
                                          , options
                                        );

            // FileMode.Create replaces any file already at savePath. The bundle stream is disposed
            // by this block, apart from the input streams.
            using ( bundle )
            using ( var file = new FileStream( savePath, FileMode.Create, FileAccess.Write, FileShare.None ) )
            {
                bundle.CopyTo( file );
            }

            return issues;
        }
        finally
        {
            foreach ( var stream in streams )
            {
                stream.Dispose();
            }
        }
    }

    /// <summary>
    /// Set once at construction and passed unchanged to every Bundle call.
    /// </summary>
    private readonly IDocumentToPdfConverter _converter;
}

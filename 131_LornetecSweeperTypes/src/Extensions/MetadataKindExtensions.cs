/*
 * Translates metadata kind values between the engine's MetadataKind enum and the web host's
 * EMetadataKind DTO enum, using two extension methods that are each a single switch expression.
 * ToDto and FromDto are hand-kept inverse tables: each arm in one has a mirrored arm in the other,
 * so converting a listed value one way and then back returns the starting value. Many members have
 * the same name on both sides, but some are renamed, such as TICKMARKSINFO and SNOTES, or
 * DATASTORE and COREMETA_DP. Any value without an arm throws ArgumentException instead of falling
 * back to a default. Neither method holds state, so they can be called in any order.
 */
using System;
using Lornetec.Sweeper.Engine;
using Dto = Lornetec.Metadata.WebHost;

namespace Lornetec.Sweeper.Types.Extensions;

/// <summary>
/// Extension methods for converting MetadataKind values between Engine and DTO representations.
/// </summary>
public static class MetadataKindExtensions
{
    /// <summary>
    /// Converts an Engine.MetadataKind to a Dto.EMetadataKind.
    /// </summary>
    /// <param name="kind">The Engine MetadataKind value.</param>
    /// <returns>The corresponding Dto.EMetadataKind value.</returns>
    /// <exception cref="ArgumentException">Thrown when kind is not recognized.</exception>
    public static Dto.EMetadataKind ToDto(this MetadataKind kind)
    {
        // The arms match by enum member, not by underlying number, so the two enums' numeric
        // values do not have to agree. Even members with the same name, such as NAMETABLE, need
        // their own arm because the two enums are separate types. Each pattern is a single
        // constant and no two overlap, so the group headings only organise the list and arm order
        // has no effect. Example: MetadataKind.TICKMARKSINFO matches its arm and comes back as
        // EMetadataKind.SNOTES. A new engine member without an arm here reaches the discard and
        // throws, naming "kind" as the parameter. Give any arm added here a mirrored arm in
        // FromDto so round trips still work.
        return kind switch
        {
            // Header-like containers
            MetadataKind.GLOBALHEADER => Dto.EMetadataKind.SHEADER,
            MetadataKind.SBOQAD94BodyProperties => Dto.EMetadataKind.SBOQAD94BOD,
            MetadataKind.SBOQAMarkerProperties => Dto.EMetadataKind.SBOQINF,

            // Tables
            MetadataKind.NAMETABLE => Dto.EMetadataKind.NAMETABLE,
            MetadataKind.REMAPTABLE => Dto.EMetadataKind.REMAPTABLE,

            // Comments
            MetadataKind.COMMENT => Dto.EMetadataKind.SCOMMENT,
            MetadataKind.AUTHENTICATEDCOMMENT => Dto.EMetadataKind.SCOMMENTAUTH,
            MetadataKind.ACCESSTOKEN => Dto.EMetadataKind.ACCESSTOKEN,
            MetadataKind.RESOLVEDCOMMENT => Dto.EMetadataKind.SCOMMENTRES,
            MetadataKind.REQUESTTOKEN => Dto.EMetadataKind.REQUESTTOKEN,
            MetadataKind.SCOMMENTPREA => Dto.EMetadataKind.SCOMMENTPREA,

            // Markup
            MetadataKind.MARKUPGROUPPROPERTIES => Dto.EMetadataKind.SMARKUPGROUPPROPERTIES,
            MetadataKind.MARKUP => Dto.EMetadataKind.SMARKUP,
            MetadataKind.COREMETA_METADATA => Dto.EMetadataKind.COREMETA_METADATA,
            MetadataKind.STAMPPROPERTIES => Dto.EMetadataKind.STAMPPROPERTIES,
            MetadataKind.SMARKUPRES => Dto.EMetadataKind.SMARKUPRES,

            // Styles
            MetadataKind.STYLEDATA => Dto.EMetadataKind.STYLEDATA,
            MetadataKind.STYLEDATA2 => Dto.EMetadataKind.STYLEDATA2,
            MetadataKind.OWNERRECORD => Dto.EMetadataKind.OWNERRECORD,
            MetadataKind.LISTSTYLEPROPERTIES => Dto.EMetadataKind.SLISTSTYLEPROPERTIES,

            // Deletions
            MetadataKind.DELETEDINFO => Dto.EMetadataKind.SDELETEDINFO,
            MetadataKind.ORIGINALINSERTINFO => Dto.EMetadataKind.SORIGINALINSERTMETA,
            MetadataKind.MOVERECORD => Dto.EMetadataKind.SMOVERECORD,
            MetadataKind.SDELETEDINFORES => Dto.EMetadataKind.SDELETEDINFORES,
            MetadataKind.SORIGINALINSERTMETARES => Dto.EMetadataKind.SORIGINALINSERTMETARES,

            // Annotations
            MetadataKind.TICKMARKSINFO => Dto.EMetadataKind.SNOTES,
            MetadataKind.HIGHLIGHTINFO => Dto.EMetadataKind.SHIGHLIGHTINFO,
            MetadataKind.SANNOTEXTENSION => Dto.EMetadataKind.SANNOTEXTENSION,

            // Footnotes
            MetadataKind.FOOTNOTE_INFO => Dto.EMetadataKind.FOOTNOTE_INFO,
            MetadataKind.SRECOVERYFEATURE => Dto.EMetadataKind.SRECOVERYFEATURE,

            // Document properties
            MetadataKind.INCREMENTALSAVEINFO => Dto.EMetadataKind.SINCREMENTALSAVEINFO,
            MetadataKind.LASTSAVECONTENTVER => Dto.EMetadataKind.LASTSAVECONTENTVER,
            MetadataKind.LASTSAVEINFO => Dto.EMetadataKind.LASTSAVEINFO,
            MetadataKind.APPLICATIONDATA => Dto.EMetadataKind.APPLICATIONDATA,
            MetadataKind.AGNOSTIC_APPLICATIONDATA => Dto.EMetadataKind.AGNOSTIC_APPLICATIONDATA,
            MetadataKind.APPLICATIONIDENTITY => Dto.EMetadataKind.APPLICATIONIDENTITY,
            MetadataKind.DOCPROPOSPECIFICSINFO => Dto.EMetadataKind.DOCPROPOSPECIFICSINFO,
            MetadataKind.DOCPROPOSPECIFICSEXT => Dto.EMetadataKind.DOCPROPOSPECIFICSEXT,
            MetadataKind.DOC_APPLICATION => Dto.EMetadataKind.DOC_APPLICATION,
            MetadataKind.DOCCORE_MAC => Dto.EMetadataKind.SBOQACORE_MAC,
            MetadataKind.DOCOPTIONALLY_RENDERED => Dto.EMetadataKind.SBOQAOPTIONALLY_RENDERED,
            MetadataKind.DOCUMENTPROPERTIES => Dto.EMetadataKind.SDOCUMENTPROPERTIES,
            MetadataKind.DATASTORE => Dto.EMetadataKind.COREMETA_DP,
            MetadataKind.DOC_APPLICATION2 => Dto.EMetadataKind.AGNOSTIC_DOC_APPLICATION,
            MetadataKind.OPTIONALLY_RENDERED => Dto.EMetadataKind.SBOQAMICROSOFTOPTIONAL_RENDERED,

            // Links
            MetadataKind.HYPERLINK => Dto.EMetadataKind.SHYPERLINK,
            MetadataKind.INCOMINGHYPERLINK => Dto.EMetadataKind.INCOMINGHYPERLINK,

            // Shared strings
            MetadataKind.SHARESTRINGTABLE => Dto.EMetadataKind.SSTRING,
            MetadataKind.RSRCREF => Dto.EMetadataKind.RESOURCEREF,
            MetadataKind.RESOURCES_ACTIONS => Dto.EMetadataKind.RESOURCES_ACTIONS,
            MetadataKind.RESOURCES => Dto.EMetadataKind.RESOURCES,
            MetadataKind.RESOURCES_OBSOLETE => Dto.EMetadataKind.RESOURCES_OBSOLETE,
            MetadataKind.CITATIONS_RES => Dto.EMetadataKind.CITATIONS_RES,
            MetadataKind.PASTEDORPLACEDITEM => Dto.EMetadataKind.PASTEDORPLACEDITEM,

            // Embedded metafiles
            MetadataKind.EMBMETAFILELIST => Dto.EMetadataKind.EMBMETAFILELIST,
            MetadataKind.EMBMETAFILE => Dto.EMetadataKind.EMBMETAFILE,
            MetadataKind.EMBNAMETABLE => Dto.EMetadataKind.EMBNAMETABLE,
            MetadataKind.EMBREMAPTABLE => Dto.EMetadataKind.EMBREMAPTABLE,
            MetadataKind.EMBSTYLE => Dto.EMetadataKind.EMBSTYLE,
            MetadataKind.CHUNKEDEMB => Dto.EMetadataKind.CHUNKEDEMB,
            MetadataKind.CORELATEDDATA => Dto.EMetadataKind.CORELATEDDATA,
            MetadataKind.EMMFLINK => Dto.EMetadataKind.EMMFLINK,
            MetadataKind.SEMMFLINK => Dto.EMetadataKind.SEMMFLINK,
            MetadataKind.DTBINDING => Dto.EMetadataKind.DTBINDING,
            MetadataKind.SLO_BITSIMAGE_REFERENCE => Dto.EMetadataKind.SLO_BITSIMAGE_REFERENCE,
            MetadataKind.SLO_BITSIMAGE => Dto.EMetadataKind.SLO_BITSIMAGE,
            MetadataKind.EMB_COVER => Dto.EMetadataKind.EMB_COVER,
            MetadataKind.DTXFORMATINSTANCE => Dto.EMetadataKind.DTXFORMATINSTANCE,
            MetadataKind.XMPMETADATA => Dto.EMetadataKind.XMPMETADATA,
            MetadataKind.SEMBED_VERIFY_COUNTER => Dto.EMetadataKind.SEMBED_VERIFY_COUNTER,
            MetadataKind.SEMBED_VERIFY => Dto.EMetadataKind.SEMBED_VERIFY,
            MetadataKind.SEMBED_VERIFY_LIT => Dto.EMetadataKind.SEMBED_VERIFY_LIT,

            // ObjectMap
            MetadataKind.OBJECTMAP => Dto.EMetadataKind.OBJECTMAP,
            MetadataKind.OBJECTMAPEX => Dto.EMetadataKind.OBJECTMAPEX,
            MetadataKind.AGNOSTIC_OBJECTMAP => Dto.EMetadataKind.AGNOSTIC_OBJECTMAP,

            // Simple wrappers
            MetadataKind.THEMEFULLNAME => Dto.EMetadataKind.THEMEFULLNAME,
            MetadataKind.RDXRENDERERDATA => Dto.EMetadataKind.RDXRENDERERDATA,
            MetadataKind.PERMISSION => Dto.EMetadataKind.SPERMISSION,
            MetadataKind.ANCESTORS => Dto.EMetadataKind.SANCESTORS,
            MetadataKind.EXCLUDEDSYSTEMS => Dto.EMetadataKind.SEXCLUDESYSTEMS,
            MetadataKind.EDGESTYLES => Dto.EMetadataKind.EDGESTYLES,

            // PDF support
            MetadataKind.PDF_OVERLAY_DATA => Dto.EMetadataKind.PDF_OVERLAY_DATA,
            MetadataKind.ORIGINAL_DOCUMENT_BYTES => Dto.EMetadataKind.ORIGDOCBYTES,
            MetadataKind.PDF_RENDER_HELPER => Dto.EMetadataKind.PDF_RENDER_HELPER,
            MetadataKind.PDF_RENDERED_BYTES => Dto.EMetadataKind.PDF_RENDERED_BYTES,
            MetadataKind.PDF_TO_COMPARE => Dto.EMetadataKind.PDF_TO_COMPARE,
            MetadataKind.PDF_RENDER_INFO => Dto.EMetadataKind.PDF_RENDER_INFO,

            // Word document support
            MetadataKind.WORD_PANEL_CACHE => Dto.EMetadataKind.WORD_PANEL_CACHE,
            MetadataKind.ORIGINAL_FILTERED_RTF_BYTES => Dto.EMetadataKind.ORIGFILTEREDRTFBYTES,

            // BOQA support
            MetadataKind.BOQADATA => Dto.EMetadataKind.BOQADATA,
            MetadataKind.SREPLACETEXT => Dto.EMetadataKind.SREPLACETEXT,

            // Encryption support
            MetadataKind.SOBJECTSALT => Dto.EMetadataKind.SOBJECTSALT,
            MetadataKind.SSIGNATURE => Dto.EMetadataKind.SSIGNATURE,
            MetadataKind.SWRAPPEDKEY => Dto.EMetadataKind.SWRAPPEDKEY,

            // Ligature support
            MetadataKind.LIGATURE_INFO => Dto.EMetadataKind.LIGATURE_INFO,

            // Reference PDF
            MetadataKind.REF_PDF => Dto.EMetadataKind.REF_PDF,
            MetadataKind.MANIFEST_KEY_REGISTER => Dto.EMetadataKind.MANIFEST_KEY_REGISTER,

            _ => throw new ArgumentException($"Unknown MetadataKind: {kind}", nameof(kind))
        };
    }

    /// <summary>
    /// Converts a Dto.EMetadataKind to an Engine.MetadataKind.
    /// </summary>
    /// <param name="kind">The DTO EMetadataKind value.</param>
    /// <returns>The corresponding Engine.MetadataKind value.</returns>
    /// <exception cref="ArgumentException">Thrown when kind is not recognized.</exception>
    public static MetadataKind FromDto(this Dto.EMetadataKind kind)
    {
        // This table is the reverse of the one in ToDto, arm for arm and in the same grouping.
        // Example: EMetadataKind.COREMETA_DP becomes MetadataKind.DATASTORE, and ToDto sends that
        // back to COREMETA_DP. A DTO value with no arm, including a number cast into the enum that
        // matches no named member, reaches the discard and throws ArgumentException. The message
        // is built from the enum's ToString, so an unnamed value shows up as its number. New DTO
        // members need an arm here and a matching one in ToDto.
        return kind switch
        {
            // Header-like containers
            Dto.EMetadataKind.SHEADER => MetadataKind.GLOBALHEADER,
            Dto.EMetadataKind.SBOQAD94BOD => MetadataKind.SBOQAD94BodyProperties,
            Dto.EMetadataKind.SBOQINF => MetadataKind.SBOQAMarkerProperties,

            // Tables
            Dto.EMetadataKind.NAMETABLE => MetadataKind.NAMETABLE,
            Dto.EMetadataKind.REMAPTABLE => MetadataKind.REMAPTABLE,

            // Comments
            Dto.EMetadataKind.SCOMMENT => MetadataKind.COMMENT,
            Dto.EMetadataKind.SCOMMENTAUTH => MetadataKind.AUTHENTICATEDCOMMENT,
            Dto.EMetadataKind.ACCESSTOKEN => MetadataKind.ACCESSTOKEN,
            Dto.EMetadataKind.SCOMMENTRES => MetadataKind.RESOLVEDCOMMENT,
            Dto.EMetadataKind.REQUESTTOKEN => MetadataKind.REQUESTTOKEN,
            Dto.EMetadataKind.SCOMMENTPREA => MetadataKind.SCOMMENTPREA,

            // Markup
            Dto.EMetadataKind.SMARKUPGROUPPROPERTIES => MetadataKind.MARKUPGROUPPROPERTIES,
            Dto.EMetadataKind.SMARKUP => MetadataKind.MARKUP,
            Dto.EMetadataKind.COREMETA_METADATA => MetadataKind.COREMETA_METADATA,
            Dto.EMetadataKind.STAMPPROPERTIES => MetadataKind.STAMPPROPERTIES,
            Dto.EMetadataKind.SMARKUPRES => MetadataKind.SMARKUPRES,

            // Styles
            Dto.EMetadataKind.STYLEDATA => MetadataKind.STYLEDATA,
            Dto.EMetadataKind.STYLEDATA2 => MetadataKind.STYLEDATA2,
            Dto.EMetadataKind.OWNERRECORD => MetadataKind.OWNERRECORD,
            Dto.EMetadataKind.SLISTSTYLEPROPERTIES => MetadataKind.LISTSTYLEPROPERTIES,

            // Deletions
            Dto.EMetadataKind.SDELETEDINFO => MetadataKind.DELETEDINFO,
            Dto.EMetadataKind.SORIGINALINSERTMETA => MetadataKind.ORIGINALINSERTINFO,
            Dto.EMetadataKind.SMOVERECORD => MetadataKind.MOVERECORD,
            Dto.EMetadataKind.SDELETEDINFORES => MetadataKind.SDELETEDINFORES,
            Dto.EMetadataKind.SORIGINALINSERTMETARES => MetadataKind.SORIGINALINSERTMETARES,

            // Annotations
            Dto.EMetadataKind.SNOTES => MetadataKind.TICKMARKSINFO,
            Dto.EMetadataKind.SHIGHLIGHTINFO => MetadataKind.HIGHLIGHTINFO,
            Dto.EMetadataKind.SANNOTEXTENSION => MetadataKind.SANNOTEXTENSION,

            // Footnotes
            Dto.EMetadataKind.FOOTNOTE_INFO => MetadataKind.FOOTNOTE_INFO,
            Dto.EMetadataKind.SRECOVERYFEATURE => MetadataKind.SRECOVERYFEATURE,

            // Document properties
            Dto.EMetadataKind.SINCREMENTALSAVEINFO => MetadataKind.INCREMENTALSAVEINFO,
            Dto.EMetadataKind.LASTSAVECONTENTVER => MetadataKind.LASTSAVECONTENTVER,
            Dto.EMetadataKind.LASTSAVEINFO => MetadataKind.LASTSAVEINFO,
            Dto.EMetadataKind.APPLICATIONDATA => MetadataKind.APPLICATIONDATA,
            Dto.EMetadataKind.AGNOSTIC_APPLICATIONDATA => MetadataKind.AGNOSTIC_APPLICATIONDATA,
            Dto.EMetadataKind.APPLICATIONIDENTITY => MetadataKind.APPLICATIONIDENTITY,
            Dto.EMetadataKind.DOCPROPOSPECIFICSINFO => MetadataKind.DOCPROPOSPECIFICSINFO,
            Dto.EMetadataKind.DOCPROPOSPECIFICSEXT => MetadataKind.DOCPROPOSPECIFICSEXT,
            Dto.EMetadataKind.DOC_APPLICATION => MetadataKind.DOC_APPLICATION,
            Dto.EMetadataKind.SBOQACORE_MAC => MetadataKind.DOCCORE_MAC,
            Dto.EMetadataKind.SBOQAOPTIONALLY_RENDERED => MetadataKind.DOCOPTIONALLY_RENDERED,
            Dto.EMetadataKind.SDOCUMENTPROPERTIES => MetadataKind.DOCUMENTPROPERTIES,
            Dto.EMetadataKind.COREMETA_DP => MetadataKind.DATASTORE,
            Dto.EMetadataKind.AGNOSTIC_DOC_APPLICATION => MetadataKind.DOC_APPLICATION2,
            Dto.EMetadataKind.SBOQAMICROSOFTOPTIONAL_RENDERED => MetadataKind.OPTIONALLY_RENDERED,

            // Links
            Dto.EMetadataKind.SHYPERLINK => MetadataKind.HYPERLINK,
            Dto.EMetadataKind.INCOMINGHYPERLINK => MetadataKind.INCOMINGHYPERLINK,

            // Shared strings
            Dto.EMetadataKind.SSTRING => MetadataKind.SHARESTRINGTABLE,
            Dto.EMetadataKind.RESOURCEREF => MetadataKind.RSRCREF,
            Dto.EMetadataKind.RESOURCES_ACTIONS => MetadataKind.RESOURCES_ACTIONS,
            Dto.EMetadataKind.RESOURCES => MetadataKind.RESOURCES,
            Dto.EMetadataKind.RESOURCES_OBSOLETE => MetadataKind.RESOURCES_OBSOLETE,
            Dto.EMetadataKind.CITATIONS_RES => MetadataKind.CITATIONS_RES,
            Dto.EMetadataKind.PASTEDORPLACEDITEM => MetadataKind.PASTEDORPLACEDITEM,

            // Embedded metafiles
            Dto.EMetadataKind.EMBMETAFILELIST => MetadataKind.EMBMETAFILELIST,
            Dto.EMetadataKind.EMBMETAFILE => MetadataKind.EMBMETAFILE,
            Dto.EMetadataKind.EMBNAMETABLE => MetadataKind.EMBNAMETABLE,
            Dto.EMetadataKind.EMBREMAPTABLE => MetadataKind.EMBREMAPTABLE,
            Dto.EMetadataKind.EMBSTYLE => MetadataKind.EMBSTYLE,
            Dto.EMetadataKind.CHUNKEDEMB => MetadataKind.CHUNKEDEMB,
            Dto.EMetadataKind.CORELATEDDATA => MetadataKind.CORELATEDDATA,
            Dto.EMetadataKind.EMMFLINK => MetadataKind.EMMFLINK,
            Dto.EMetadataKind.SEMMFLINK => MetadataKind.SEMMFLINK,
            Dto.EMetadataKind.DTBINDING => MetadataKind.DTBINDING,
            Dto.EMetadataKind.SLO_BITSIMAGE_REFERENCE => MetadataKind.SLO_BITSIMAGE_REFERENCE,
            Dto.EMetadataKind.SLO_BITSIMAGE => MetadataKind.SLO_BITSIMAGE,
            Dto.EMetadataKind.EMB_COVER => MetadataKind.EMB_COVER,
            Dto.EMetadataKind.DTXFORMATINSTANCE => MetadataKind.DTXFORMATINSTANCE,
            Dto.EMetadataKind.XMPMETADATA => MetadataKind.XMPMETADATA,
            Dto.EMetadataKind.SEMBED_VERIFY_COUNTER => MetadataKind.SEMBED_VERIFY_COUNTER,
            Dto.EMetadataKind.SEMBED_VERIFY => MetadataKind.SEMBED_VERIFY,
            Dto.EMetadataKind.SEMBED_VERIFY_LIT => MetadataKind.SEMBED_VERIFY_LIT,

            // ObjectMap
            Dto.EMetadataKind.OBJECTMAP => MetadataKind.OBJECTMAP,
            Dto.EMetadataKind.OBJECTMAPEX => MetadataKind.OBJECTMAPEX,
            Dto.EMetadataKind.AGNOSTIC_OBJECTMAP => MetadataKind.AGNOSTIC_OBJECTMAP,

            // Simple wrappers
            Dto.EMetadataKind.THEMEFULLNAME => MetadataKind.THEMEFULLNAME,
            Dto.EMetadataKind.RDXRENDERERDATA => MetadataKind.RDXRENDERERDATA,
            Dto.EMetadataKind.SPERMISSION => MetadataKind.PERMISSION,
            Dto.EMetadataKind.SANCESTORS => MetadataKind.ANCESTORS,
            Dto.EMetadataKind.SEXCLUDESYSTEMS => MetadataKind.EXCLUDEDSYSTEMS,
            Dto.EMetadataKind.EDGESTYLES => MetadataKind.EDGESTYLES,

            // PDF support
            Dto.EMetadataKind.PDF_OVERLAY_DATA => MetadataKind.PDF_OVERLAY_DATA,
            Dto.EMetadataKind.ORIGDOCBYTES => MetadataKind.ORIGINAL_DOCUMENT_BYTES,
            Dto.EMetadataKind.PDF_RENDER_HELPER => MetadataKind.PDF_RENDER_HELPER,
            Dto.EMetadataKind.PDF_RENDERED_BYTES => MetadataKind.PDF_RENDERED_BYTES,
            Dto.EMetadataKind.PDF_TO_COMPARE => MetadataKind.PDF_TO_COMPARE,
            Dto.EMetadataKind.PDF_RENDER_INFO => MetadataKind.PDF_RENDER_INFO,

            // Word document support
            Dto.EMetadataKind.WORD_PANEL_CACHE => MetadataKind.WORD_PANEL_CACHE,
            Dto.EMetadataKind.ORIGFILTEREDRTFBYTES => MetadataKind.ORIGINAL_FILTERED_RTF_BYTES,

            // BOQA support
            Dto.EMetadataKind.BOQADATA => MetadataKind.BOQADATA,
            Dto.EMetadataKind.SREPLACETEXT => MetadataKind.SREPLACETEXT,

            // Encryption support
            Dto.EMetadataKind.SOBJECTSALT => MetadataKind.SOBJECTSALT,
            Dto.EMetadataKind.SSIGNATURE => MetadataKind.SSIGNATURE,
            Dto.EMetadataKind.SWRAPPEDKEY => MetadataKind.SWRAPPEDKEY,

            // Ligature support
            Dto.EMetadataKind.LIGATURE_INFO => MetadataKind.LIGATURE_INFO,

            // Reference PDF
            Dto.EMetadataKind.REF_PDF => MetadataKind.REF_PDF,
            Dto.EMetadataKind.MANIFEST_KEY_REGISTER => MetadataKind.MANIFEST_KEY_REGISTER,

            _ => throw new ArgumentException($"Unknown EMetadataKind: {kind}", nameof(kind))
        };
    }
}

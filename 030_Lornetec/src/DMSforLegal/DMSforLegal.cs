/*
 * Declares embedded COM interop types that let managed code call a document store's file-location
 * objects without a full interop assembly. An IFileLocation exposes read-only strings and a
 * modification time, saves its content to a local path through SaveTo, and reaches its history
 * through Versions, an IFileLocations collection whose indexer returns further IFileLocation
 * objects. Member order mirrors the COM vtable, so the gap methods hold unused slots in place.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace DMSforLegal
{
    /// <summary>
    /// TypeIdentifier with this Guid lets this local copy be matched to the same COM interface as
    /// any other embedded copy that carries the same Guid.
    /// </summary>
    [ComImport, Guid("29F8112C-68CD-40DF-BCBA-A3B38D3BE71A"), TypeIdentifier]
    public interface IFileLocation
    {
        [DispId(1610743808)]
        string ObjectIdentifier
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743808)][return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1610743809)]
        string Name
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743809)][return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1610743810)]
        string URL
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743810)][return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1610743811)]
        string SiteURL
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743811)][return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1610743812)]
        string Version
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743812)][return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        /// <summary>
        /// The path crosses to COM as a BSTR, and the native result comes back as a bool.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743813)]
        bool SaveTo([In, MarshalAs(UnmanagedType.BStr)] string aFilePath);

        /// <summary>
        /// Reserves four vtable slots so Modified lands on its native slot; removing or reordering
        /// members here would shift every later call onto the wrong native method.
        /// </summary>
        [SpecialName]
        void _VtblGap1_4();

        [DispId(1610743818)]
        DateTime Modified
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743818)]
            get;
        }

        [DispId(1610743819)]
        string ModifiedBy
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743819)][return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1610743820)]
        string CheckInComment
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743820)][return: MarshalAs(UnmanagedType.BStr)]
            get;
        }

        [DispId(1610743821)]
        IFileLocations Versions
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743821)][return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Reserves one slot between Versions and MakeLastVersionFileLocation, keeping the same
        /// slot alignment.
        /// </summary>
        [SpecialName]
        void _VtblGap2_1();

        [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743823)][return: MarshalAs(UnmanagedType.Interface)]
        IFileLocation MakeLastVersionFileLocation();
    }

    [ComImport, TypeIdentifier, Guid("F274F1C2-7CD0-494E-93B1-F6EAAFEBD0A3")]
    public interface IFileLocations : System.Collections.IEnumerable
    {
        [DispId(1610743808)]
        int Count
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(1610743808)]
            get;
        }

        /// <summary>
        /// DispId 0 makes the indexer the COM default member, so late-bound callers can index the
        /// collection directly.
        /// </summary>
        [DispId(0)]
        IFileLocation this[[In] int anIndex]
        {
            [MethodImpl(MethodImplOptions.InternalCall), DispId(0)][return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    /// <summary>
    /// Values are 0, 1 and 2 in declaration order and cross the COM boundary as those integers, so
    /// inserting or reordering names changes what the other side receives.
    /// </summary>
    [TypeIdentifier("9826485D-AC40-4AD0-8BC0-E2D57294E28A", "DMSforLegal.ShowPropertiesDialogType")]
    public enum ShowPropertiesDialogType
    {
        pdsaShow,
        pdsaShowForEmptyProperties,
        pdsaDontShow
    }
}

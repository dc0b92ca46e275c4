namespace Lornetec.PDF.Qpdf;

public sealed class QPdfStream : QPdfObject
{
    internal QPdfStream(QPdfRef @ref, QPdfContext context) : base(@ref, context)
    {
    }

    /// <summary>
    /// Get the fully decoded/decompressed/filtered stream data
    /// </summary>
    /// <returns>Decompressed PDF data</returns>
    public byte[] GetData()
    {
        return API.QPDF_OH_Get_Stream_Data(Handle, Ref.Id);
    }

    /// <summary>
    /// Get the raw stream data. For uncompressed stream, no-op.
    /// </summary>
    /// <returns>Raw PDF data</returns>
    public byte[] GetRawData()
    {
        return API.QPDF_OH_Get_Raw_Stream_Data(Handle, Ref.Id);
    }

    /// <summary>
    ///  Get the fully decoded/decompressed/filtered stream data up until a certain level
    /// </summary>
    /// <param name="level">Maximum decode level</param>
    public byte[] GetData(QPdfStreamDecodeLevel level)
    {
        return API.QPDF_OH_Get_Stream_Data(Handle, Ref.Id, ToNativeLevel(level));
    }

    /// <summary>
    /// Any value outside the four known levels throws rather than passing an undefined level to the
    /// native call.
    /// </summary>
    private static API.qpdf_stream_decode_level_e ToNativeLevel(QPdfStreamDecodeLevel level)
    {
        return level switch
        {
            QPdfStreamDecodeLevel.None => API.qpdf_stream_decode_level_e.qpdf_dl_none,
            QPdfStreamDecodeLevel.Generalized => API.qpdf_stream_decode_level_e.qpdf_dl_generalized,
            QPdfStreamDecodeLevel.Specialized => API.qpdf_stream_decode_level_e.qpdf_dl_specialized,
            QPdfStreamDecodeLevel.All => API.qpdf_stream_decode_level_e.qpdf_dl_all,
            _ => throw new ArgumentOutOfRangeException(nameof(level))
        };
    }

    /// <summary>
    /// Get the length of the fully decoded/decompressed/filtered stream data
    /// </summary>
    public ulong GetDataLength()
    {
        return API.QPDF_OH_Get_Stream_Data_Length(Handle, Ref.Id);
    }


    /// <summary>
    /// Replace the stream data with the fully decoded/decompressed data.
    /// </summary>
    /// <param name="data">Uncompressed PDF stream data</param>
    public void ReplaceData(byte[] data)
    {
        API.QPDF_OH_Replace_Stream_Data(Handle, Ref.Id, data);
    }

    /// <summary>
    /// Replace the stream data with data that is already filtered according to
    /// the specified filter, which is set as /Filter in the stream dictionary.
    /// 
    /// qpdf will perform no validation on the stream data. Filters can be
    /// cleared by calling <see cref="ReplaceData(byte[])"/>.
    /// </summary>
    /// <param name="data">Pre-compressed PDF stream</param>
    /// <param name="filterName">Filter to use to decompress</param>
    public void ReplaceRawData(byte[] data, string filterName)
    {
        ReplaceRawData(data, [filterName]);
    }

    /// <summary>
    /// Same as <see cref="ReplaceRawData(byte[],string)"/> but supports an array of filters. Array of filters
    /// must contain at least one filter. Use <see cref="ReplaceData(byte[])"/> to clear filters.
    /// </summary>
    public void ReplaceRawData(byte[] data, IReadOnlyList<string> filterChain)
    {
        // An empty chain is rejected because the method would otherwise leave the data unfiltered
        // while the caller expects encoded bytes.
        if (filterChain.Count == 0)
            throw new ArgumentException("Filter chain must contain at least one filter; use ReplaceData() to clear /Filter.", nameof(filterChain));
        
        // ReplaceData must run first because it clears the filter state. Writing /Filter before it
        // would lose the filter.
        ReplaceData(data);

        var dict = GetDict();

        // A single filter is stored as a plain name, not as a one-element array.
        if (filterChain.Count == 1)
        {
            dict.ReplaceKey("/Filter", Context.CreateName(filterChain[0]));
            return;
        }
        
        var chain = Context.CreateArray();
        foreach (var name in filterChain)
        {
            chain.Add(Context.CreateName(name));
        }
        dict.ReplaceKey("/Filter", chain);
    }
    
    /// <summary>
    /// Replace the stream data with pre-compressed data using a single filter,
    /// keeping the /DecodeParms entry that matched the stream's last filter.
    ///
    /// <para>
    /// Necessary because <see cref="ReplaceRawData(byte[],string)"/>
    /// does not keep /DecodeParms — fine for decoders such as Flate, LZW or RLE,
    /// but lossy for DCT, whose transform/colorspace semantics only round-trip
    /// when paired with the original /DecodeParms.
    /// </para>
    ///
    /// <para>
    /// On a malformed stream dict (/Filter typed QPdfNull / QPdfNumber / etc., or
    /// /Filter set without matching /DecodeParms), /DecodeParms is not restored.
    /// </para>
    /// </summary>
    /// <param name="data">Pre-compressed PDF stream</param>
    public void ReplaceRawDataUnwrapped(byte[] data, string filterName)
    {
        var dict = GetDict();
        var filterObj = dict.GetValueOrDefault<QPdfObject>("/Filter");
        // A single name filter keeps /DecodeParms only if it is a dict. A one-element array pairs
        // with a dict. A longer array needs a parms array of the same length, and its last entry
        // is taken, which may be null.
        var parmsObj = dict.GetValueOrDefault<QPdfObject>("/DecodeParms");

        // Compute the matching wire-form /DecodeParms entry BEFORE calling
        // ReplaceRawData.
        QPdfDict? parmsToPreserve = (filterObj, parmsObj) switch
        {
            (QPdfName, _) => parmsObj as QPdfDict,
            (QPdfArray { Length: 1 } arr, QPdfDict parms) when arr[0] is QPdfName => parms,
            (QPdfArray { Length: > 0 } arr, QPdfArray parms)
                when arr[arr.Length - 1] is QPdfName && parms.Length == arr.Length =>
                parms[parms.Length - 1] as QPdfDict,
            _ => null,
        };

        ReplaceRawData(data, filterName);

        // Only the last filter's parameters are re-attached, after the new /Filter is set. For
        // example, /Filter [/FlateDecode /DCTDecode] with /DecodeParms [null <<...>>] becomes
        // /Filter /DCTDecode with /DecodeParms <<...>>.
        if (parmsToPreserve != null)
            GetDict().ReplaceKey("/DecodeParms", parmsToPreserve);
    }
    
    public QPdfDict GetDict()
    {
        var dictRef = API.QPDF_OH_Get_Dict(Handle, Ref.Id);
        return Context.Resolve<QPdfDict>(dictRef);
    }

    /// <summary>
    /// Returns a new stream that holds the supplied decoded bytes, seeded with a
    /// copy of this stream's dictionary — every key except /Length and the
    /// filter-state keys /Filter and /DecodeParms. The caller is expected to
    /// adjust derived dictionary state (e.g. width/height for image downsampling).
    /// </summary>
    public QPdfStream ShallowClone(byte[] decodedData)
    {
        var clone = Context.CreateStream(decodedData, true);
        var cloneDict = clone.GetDict();

        var srcDict = GetDict();
        foreach (var key in srcDict.GetKeys())
        {
            // The clone holds decoded data, so the source's /Length and its filter-state keys
            // would describe bytes that are not there.
            if (key is "/Length" or "/Filter" or "/DecodeParms")
                continue;
            cloneDict.ReplaceKey(key, srcDict.GetKey(key));
        }
        return clone;
    }
}

/*
 * Holds one image's packed samples and reads, writes, crops and paints them per component. Get and
 * Set find the row from RowBytes, then address 8- and 16-bit samples by byte (16-bit high byte
 * first) and smaller depths by bit offset and mask. Crop copies row slices when the depth is a
 * byte multiple and otherwise copies sample by sample through Get and Set.
 */
namespace Lornetec.Bind.Pdf;

using System;
using System.Collections.Generic;
using System.Threading;

// Raw sample data for one PDF image: RowBytes per row, each row MSB-first
// and padded to a byte boundary.
internal sealed class ImageSamples
{
	public ImageSamples(int width, int height, int bpc, int comps, byte[] data)
	{
		Width = width;
		Height = height;
		Bpc = bpc;
		Comps = comps;
		Data = data;
	}

	public int Width { get; }
	public int Height { get; }
	public int Bpc { get; }
	public int Comps { get; }
	public byte[] Data { get; }

	/// <summary>
	/// Rounds the packed bits of a row up to whole bytes: width 3, one component at 1 bit gives (3
	/// + 7) / 8 = 1.
	/// </summary>
	public int RowBytes => (Width * Comps * Bpc + 7) / 8;

	public void Set(int x, int y, int comp, int value)
	{
		int idx = y * RowBytes;
		switch (Bpc)
		{
			case 8:
				Data[idx + x * Comps + comp] = (byte)value;
				break;
			case 16:
				int i16 = idx + (x * Comps + comp) * 2;
				Data[i16] = (byte)(value >> 8);
				Data[i16 + 1] = (byte)value;
				break;
			default:
				int bit = (x * Comps + comp) * Bpc;
				// With Bpc 2, one component and x 1, bit is 2, shift is 4 and mask is 0x30.
				int shift = 8 - Bpc - bit % 8;
				int mask = ((1 << Bpc) - 1) << shift;
				ref byte b = ref Data[idx + bit / 8];
				// Clears the sample's bits, then ORs in the value cut to Bpc bits so neighbouring
				// samples stay untouched.
				b = (byte)((b & ~mask) | ((value << shift) & mask));
				break;
		}
	}

	public int Get(int x, int y, int comp)
	{
		int idx = y * RowBytes;
		switch (Bpc)
		{
			case 8:
				return Data[idx + x * Comps + comp];
			case 16:
				int i16 = idx + (x * Comps + comp) * 2;
				return (Data[i16] << 8) | Data[i16 + 1];
			default:
				int bit = (x * Comps + comp) * Bpc;
				return (Data[idx + bit / 8] >> (8 - Bpc - bit % 8)) & ((1 << Bpc) - 1);
		}
	}

	public ImageSamples Crop(int x0, int y0, int width, int height)
	{
		byte[] data = new byte[(width * Comps * Bpc + 7) / 8 * height];
		var sub = new ImageSamples(width, height, Bpc, Comps, data);

		if (Bpc % 8 == 0)
		{
			int unit = Comps * Bpc / 8;
			for (int y = 0; y < height; y++)
			{
				Data.AsSpan((y0 + y) * RowBytes + x0 * unit, width * unit)
					.CopyTo(data.AsSpan(y * sub.RowBytes));
			}
			return sub;
		}

		for (int y = 0; y < height; y++)
		{
			for (int x = 0; x < width; x++)
			{
				for (int c = 0; c < Comps; c++)
				{
					sub.Set(x, y, c, Get(x0 + x, y0 + y, c));
				}
			}
		}
		return sub;
	}

	// Fill each True cell with the per-component value; returns the count.
	public int Paint(bool[] cells, IReadOnlyList<int> fill, CancellationToken ct)
	{
		int n = 0;
		for (int y = 0; y < Height; y++)
		{
			// Cancellation is checked once per row, not per cell.
			ct.ThrowIfCancellationRequested();
			for (int x = 0; x < Width; x++)
			{
				// Cells are row-major with a stride of Width; fill needs one entry per component.
				if (!cells[y * Width + x])
				{
					continue;
				}
				n++;
				for (int c = 0; c < Comps; c++)
				{
					Set(x, y, c, fill[c]);
				}
			}
		}
		return n;
	}
}

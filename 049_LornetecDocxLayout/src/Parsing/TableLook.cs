/*
 * Decodes a table-look element into six conditional-formatting flags. An explicit on/off attribute
 * always wins, and otherwise each flag falls back to its bit in the hexadecimal val mask. A
 * missing element yields WordDefault instead of SchemaDefault.
 */
namespace Lornetec.Docx.Layout.Parsing;using DocumentFormat.OpenXml.Wordprocessing;using OOX=DocumentFormat.OpenXml;
internal readonly record struct TableLook(bool FirstRow,bool LastRow,bool FirstColumn,bool LastColumn,bool NoHorizontalBand,bool NoVerticalBand)
{internal const int FirstRowBit=0x20,LastRowBit=0x40,FirstColumnBit=0x80,LastColumnBit=0x100,NoHBandBit=0x200,NoVBandBit=0x400;
public static TableLook SchemaDefault{get;}=new(false,false,false,false,false,false);
public static TableLook WordDefault{get;}=new(true,false,true,false,false,true);
public static TableLook Decode(OOX.Wordprocessing.TableLook? look)
{if(look is null)return WordDefault;int bits=0;string? value=look.Val?.Value;if(!string.IsNullOrWhiteSpace(value))int.TryParse(value,System.Globalization.NumberStyles.HexNumber,System.Globalization.CultureInfo.InvariantCulture,out bits);
return new(Flag(OoxmlToken.OnOff(look.FirstRow),bits,FirstRowBit),Flag(OoxmlToken.OnOff(look.LastRow),bits,LastRowBit),Flag(OoxmlToken.OnOff(look.FirstColumn),bits,FirstColumnBit),Flag(OoxmlToken.OnOff(look.LastColumn),bits,LastColumnBit),Flag(OoxmlToken.OnOff(look.NoHorizontalBand),bits,NoHBandBit),Flag(OoxmlToken.OnOff(look.NoVerticalBand),bits,NoVBandBit));}
internal static bool Flag(bool? attribute,int bits,int mask)=>attribute??(bits&mask)!=0;
}

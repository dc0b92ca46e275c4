/*
 * Holds one static readonly XName for each local name used in the math namespace. Each name is
 * built by appending its local name to Namespace when the class is first used. Callers read these
 * shared fields instead of spelling the strings, so a typo shows up as a compile error rather than
 * a silent mismatch. Adding a name means adding one field here, below Namespace.
 */
using Lornetec.Xml;

namespace Lornetec.Docx.Schema.XNames;

/// <summary>
/// Names in the namespace "http://schemas.openxmlformats.org/officeDocument/2006/math" (prefix "m"). Each field's local name is its
/// identifier without the C# "@" escape; complex type references carry the "CT_" prefix.
/// </summary>
// ReSharper disable InconsistentNaming
public static class M
{
    /// <summary>
    /// Declared before every name built from it: static initializers run in text order.
    /// </summary>
    public static readonly XNamespace Namespace = "http://schemas.openxmlformats.org/officeDocument/2006/math";

    /// <summary>
    /// Many names come with a partner that ends in "Pr", such as acc and accPr or bar and barPr.
    /// The fields are ordered by name, not by pair.
    /// </summary>
    public static readonly XName acc = Namespace + "acc";
    public static readonly XName accPr = Namespace + "accPr";
    public static readonly XName argPr = Namespace + "argPr";
    public static readonly XName bar = Namespace + "bar";
    public static readonly XName barPr = Namespace + "barPr";
    public static readonly XName borderBox = Namespace + "borderBox";
    public static readonly XName borderBoxPr = Namespace + "borderBoxPr";
    public static readonly XName box = Namespace + "box";
    public static readonly XName boxPr = Namespace + "boxPr";
    public static readonly XName ctrlPr = Namespace + "ctrlPr";
    /// <summary>
    /// The fields are in case-insensitive alphabetical order, which is why dPr comes after den and
    /// not straight after d. Insert any new name at its place in that order.
    /// </summary>
    public static readonly XName d = Namespace + "d";
    public static readonly XName deg = Namespace + "deg";
    public static readonly XName den = Namespace + "den";
    public static readonly XName dPr = Namespace + "dPr";
    public static readonly XName e = Namespace + "e";
    public static readonly XName eqArr = Namespace + "eqArr";
    public static readonly XName eqArrPr = Namespace + "eqArrPr";
    public static readonly XName f = Namespace + "f";
    public static readonly XName fName = Namespace + "fName";
    public static readonly XName fPr = Namespace + "fPr";
    public static readonly XName func = Namespace + "func";
    public static readonly XName funcPr = Namespace + "funcPr";
    public static readonly XName groupChr = Namespace + "groupChr";
    public static readonly XName groupChrPr = Namespace + "groupChrPr";
    public static readonly XName lim = Namespace + "lim";
    public static readonly XName limLow = Namespace + "limLow";
    public static readonly XName limLowPr = Namespace + "limLowPr";
    public static readonly XName limUpp = Namespace + "limUpp";
    public static readonly XName limUppPr = Namespace + "limUppPr";
    /// <summary>
    /// m, mPr and mr show the same ordering: "mpr" sorts before "mr" once case is ignored. Choose a
    /// field by its exact spelling, since that spelling is the local name it carries.
    /// </summary>
    public static readonly XName m = Namespace + "m";
    public static readonly XName mPr = Namespace + "mPr";
    public static readonly XName mr = Namespace + "mr";
    public static readonly XName nary = Namespace + "nary";
    public static readonly XName naryPr = Namespace + "naryPr";
    public static readonly XName num = Namespace + "num";
    public static readonly XName oMath = Namespace + "oMath";
    public static readonly XName oMathPara = Namespace + "oMathPara";
    public static readonly XName oMathParaPr = Namespace + "oMathParaPr";
    public static readonly XName phant = Namespace + "phant";
    public static readonly XName phantPr = Namespace + "phantPr";
    /// <summary>
    /// r and its partner rPr are split by rad and radPr. This happens because the list is
    /// alphabetical rather than grouped by pair.
    /// </summary>
    public static readonly XName r = Namespace + "r";
    public static readonly XName rad = Namespace + "rad";
    public static readonly XName radPr = Namespace + "radPr";
    public static readonly XName rPr = Namespace + "rPr";
    public static readonly XName sPre = Namespace + "sPre";
    public static readonly XName sPrePr = Namespace + "sPrePr";
    public static readonly XName sSub = Namespace + "sSub";
    public static readonly XName sSubPr = Namespace + "sSubPr";
    public static readonly XName sSubSup = Namespace + "sSubSup";
    public static readonly XName sSubSupPr = Namespace + "sSubSupPr";
    public static readonly XName sSup = Namespace + "sSup";
    public static readonly XName sSupPr = Namespace + "sSupPr";
    public static readonly XName sub = Namespace + "sub";
    public static readonly XName sup = Namespace + "sup";
    /// <summary>
    /// The single-letter fields d, e, f, m, r and t are as distinct as the longer ones. Each is its
    /// own name built from Namespace.
    /// </summary>
    public static readonly XName t = Namespace + "t";
}

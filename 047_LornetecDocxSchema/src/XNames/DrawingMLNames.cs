/*
 * Builds one shared table of qualified XML names that all belong to a single namespace. The static
 * constructor first sets the private Namespace field from a string literal. It then forms every
 * public field by appending a literal local name to Namespace with the + operator, keeping the
 * result either as an XName or, for the CT_ entries, casting it to ComplexTypeReference. The
 * public static readonly fields are the only output of the class. Callers read them to name or
 * match XML nodes instead of repeating the namespace string and the local name each time.
 */
using Lornetec.Xml;

namespace Lornetec.Docx.Schema.XNames;

/// <summary>
/// Represents the namespace, "http://schemas.openxmlformats.org/drawingml/2006/main"
/// </summary>
public static class A
{
    /// <summary>
    /// Runs once, before the first read of any member of A, and is the only place the readonly
    /// fields can be assigned. Namespace must be set on the first line because every later line
    /// reads it; any line moved above it would read Namespace while it still holds its default
    /// value. No other line reads a field of A, so the remaining assignments can be reordered
    /// without changing any result. If any step here throws, the runtime reports a
    /// TypeInitializationException, and every later access to any member of A fails the same way,
    /// not just the failing name.
    /// </summary>
    static A()
    {
        // Namespace , "http://schemas.openxmlformats.org/drawingml/2006/main"
        Namespace = "http://schemas.openxmlformats.org/drawingml/2006/main";
        // The field is spelled @char because char is a C# keyword. The @ only escapes the
        // identifier, and the local name appended is the plain literal "char". Code that searches
        // for where this name is built should search for the string literal, not for the field
        // name.
        @char = Namespace + "char";
        // Same keyword escape as @char: ref is reserved in C#, so the identifier needs the @
        // prefix, while the stored local name is "ref" with no prefix.
        @ref = Namespace + "ref";
        // Identifiers and local names do not always agree. AElement holds the one-letter local
        // name "a", and the same renaming appears further down for "b", "d", "g", "h", "i", "l",
        // "n", "p", "r", "t", "u", "w", "x", "y" and "z". Lookups and additions should go by the
        // string literal on the right-hand side. Apart from the two escaped keywords above, the
        // lines are ordered by ordinal comparison of their local names, which is why "a" comes
        // before "accent1".
        AElement = Namespace + "a";
        // The six accent names differ only by their trailing digit, from 1 to 6. Each is its own
        // field, and nothing here groups them into a collection, so code that needs all six must
        // list every field it uses.
        accent1 = Namespace + "accent1";
        accent2 = Namespace + "accent2";
        accent3 = Namespace + "accent3";
        accent4 = Namespace + "accent4";
        accent5 = Namespace + "accent5";
        accent6 = Namespace + "accent6";
        action = Namespace + "action";
        // ahLst, ahPolar and ahXY share the ah prefix and differ only in their suffix. Choosing
        // the wrong one still compiles, so code matching on one of them will silently ignore nodes
        // named with the others.
        ahLst = Namespace + "ahLst";
        ahPolar = Namespace + "ahPolar";
        ahXY = Namespace + "ahXY";
        algn = Namespace + "algn";
        // Ten names start with "alpha". Note that "alphaMod" is a prefix of "alphaModFix". Any
        // comparison that matches local names by prefix instead of by the whole XName would treat
        // these two as the same name.
        alpha = Namespace + "alpha";
        alphaBiLevel = Namespace + "alphaBiLevel";
        alphaCeiling = Namespace + "alphaCeiling";
        alphaFloor = Namespace + "alphaFloor";
        alphaInv = Namespace + "alphaInv";
        alphaMod = Namespace + "alphaMod";
        alphaModFix = Namespace + "alphaModFix";
        alphaOff = Namespace + "alphaOff";
        alphaOutset = Namespace + "alphaOutset";
        alphaRepl = Namespace + "alphaRepl";
        // altLang sits after alphaRepl because the order is ordinal by local name: the lowercase
        // "l" in "altLang" sorts after the "p" in "alphaRepl".
        altLang = Namespace + "altLang";
        // The "amt" field holds exactly that three-letter local name; the identifier and the
        // literal are the same here.
        amt = Namespace + "amt";
        // "anchor" and "anchorCtr" are two distinct names. The shorter one is a prefix of the
        // longer, so only full-name comparison keeps them apart.
        anchor = Namespace + "anchor";
        anchorCtr = Namespace + "anchorCtr";
        ang = Namespace + "ang";
        animBg = Namespace + "animBg";
        // "arcTo" is one of the path names that end in "To". The others are cubicBezTo, lnTo,
        // moveTo and quadBezTo, and each is a separate field with its own literal.
        arcTo = Namespace + "arcTo";
        // audioCd and audioFile differ in case pattern as well as suffix: the literal is
        // "audioCd", with a lowercase "d", spelled exactly as written.
        audioCd = Namespace + "audioCd";
        audioFile = Namespace + "audioFile";
        // "avLst" follows the same "Lst" suffix pattern as ahLst, gdLst, pathLst and others in
        // this table. The suffix is part of the literal, so "avLst" and any name without the
        // suffix would be different names.
        avLst = Namespace + "avLst";
        // Bold holds the local name "b". It sits ahead of "bIns" because ordinal ordering compares
        // "b" as a prefix of "bIns". "bIns" in turn comes before "backdrop" because uppercase "I"
        // sorts before lowercase "a".
        Bold = Namespace + "b";
        bIns = Namespace + "bIns";
        backdrop = Namespace + "backdrop";
        // band1H, band1V, band2H and band2V encode a digit and a letter in the literal. bandCol
        // and bandRow follow as separate names, so code handling all band names must reference six
        // fields.
        band1H = Namespace + "band1H";
        band1V = Namespace + "band1V";
        band2H = Namespace + "band2H";
        band2V = Namespace + "band2V";
        bandCol = Namespace + "bandCol";
        bandRow = Namespace + "bandRow";
        baseline = Namespace + "baseline";
        // bevel, bevelB and bevelT are three separate names. The single-letter suffix is part of
        // the local name and cannot be dropped when matching.
        bevel = Namespace + "bevel";
        bevelB = Namespace + "bevelB";
        bevelT = Namespace + "bevelT";
        // bg1 and bg2 are numbered like dk1/dk2, lt1/lt2 and tx1/tx2 further down. bgClr and
        // bgFillStyleLst sort after them because digits come before letters in ordinal order.
        bg1 = Namespace + "bg1";
        bg2 = Namespace + "bg2";
        bgClr = Namespace + "bgClr";
        bgFillStyleLst = Namespace + "bgFillStyleLst";
        biLevel = Namespace + "biLevel";
        // Four names start with "bld": bld, bldChart, bldDgm and bldStep. bld alone is a prefix of
        // the other three.
        bld = Namespace + "bld";
        bldChart = Namespace + "bldChart";
        bldDgm = Namespace + "bldDgm";
        bldStep = Namespace + "bldStep";
        blend = Namespace + "blend";
        // blip and blipFill are distinct names. buBlip further down is a third, unrelated literal,
        // even though it shares the letters.
        blip = Namespace + "blip";
        blipFill = Namespace + "blipFill";
        // blue, blueMod and blueOff follow a base, Mod, Off pattern that the table repeats for
        // green, red, hue, lum and sat, and partly for alpha. Each member of each triple is its
        // own field.
        blue = Namespace + "blue";
        blueMod = Namespace + "blueMod";
        blueOff = Namespace + "blueOff";
        // blur and blurRad are separate names; "blur" is a prefix of "blurRad".
        blur = Namespace + "blur";
        blurRad = Namespace + "blurRad";
        bmk = Namespace + "bmk";
        bodyPr = Namespace + "bodyPr";
        bottom = Namespace + "bottom";
        // "br" is a two-letter literal stored as given; its field name and local name are the
        // same.
        br = Namespace + "br";
        bright = Namespace + "bright";
        // Eleven names begin with "bu", from buAutoNum to buSzTx. Several pairs differ only by a
        // trailing "Tx" (buClr/buClrTx, buFont/buFontTx), and buSzPct, buSzPts and buSzTx share
        // the "buSz" stem.
        buAutoNum = Namespace + "buAutoNum";
        buBlip = Namespace + "buBlip";
        buChar = Namespace + "buChar";
        buClr = Namespace + "buClr";
        buClrTx = Namespace + "buClrTx";
        buFont = Namespace + "buFont";
        buFontTx = Namespace + "buFontTx";
        buNone = Namespace + "buNone";
        buSzPct = Namespace + "buSzPct";
        buSzPts = Namespace + "buSzPts";
        buSzTx = Namespace + "buSzTx";
        // bwMode ends the "b" run. Names starting with "c" follow, again in ordinal order.
        bwMode = Namespace + "bwMode";
        // The six "cNv" names sort before "camera" because uppercase "N" precedes lowercase "a" in
        // ordinal comparison. The five "nv" names further down (nvCxnSpPr to nvSpPr) are different
        // literals; the "c" prefix is part of each local name here.
        cNvCxnSpPr = Namespace + "cNvCxnSpPr";
        cNvGraphicFramePr = Namespace + "cNvGraphicFramePr";
        cNvGrpSpPr = Namespace + "cNvGrpSpPr";
        cNvPicPr = Namespace + "cNvPicPr";
        cNvPr = Namespace + "cNvPr";
        cNvSpPr = Namespace + "cNvSpPr";
        camera = Namespace + "camera";
        cap = Namespace + "cap";
        // categoryIdx and seriesIdx (further down) both end in "Idx". idx also exists as a name on
        // its own.
        categoryIdx = Namespace + "categoryIdx";
        cell3D = Namespace + "cell3D";
        // chExt and chOff are distinct from ext and off. The "ch" prefix is part of the literal,
        // so matching on ext will not find chExt.
        chExt = Namespace + "chExt";
        chOff = Namespace + "chOff";
        charset = Namespace + "charset";
        chart = Namespace + "chart";
        // "close" is a separate local name from CT_Path2DClose below; the CT_ entries are
        // ComplexTypeReference values, not XName values.
        close = Namespace + "close";
        // Six names start with "clr": clrChange, clrFrom, clrMap, clrRepl, clrScheme and clrTo.
        // clrMap is unrelated to masterClrMapping and overrideClrMapping, which are longer,
        // separate literals.
        clrChange = Namespace + "clrChange";
        clrFrom = Namespace + "clrFrom";
        clrMap = Namespace + "clrMap";
        clrRepl = Namespace + "clrRepl";
        clrScheme = Namespace + "clrScheme";
        clrTo = Namespace + "clrTo";
        // cmpd and comp are spelled differently and are separate names, even though both are short
        // strings starting with "c".
        cmpd = Namespace + "cmpd";
        comp = Namespace + "comp";
        compatLnSpc = Namespace + "compatLnSpc";
        cont = Namespace + "cont";
        contentType = Namespace + "contentType";
        // contourClr and contourW share a stem; the trailing "W" is part of the local name.
        contourClr = Namespace + "contourClr";
        contourW = Namespace + "contourW";
        contrast = Namespace + "contrast";
        cpLocks = Namespace + "cpLocks";
        // "cs" and "cstate" are separate names. The two-letter one is stored exactly as "cs".
        cs = Namespace + "cs";
        cstate = Namespace + "cstate";
        // cubicBezTo sits apart from quadBezTo because the order follows the literal, not any
        // grouping by meaning.
        cubicBezTo = Namespace + "cubicBezTo";
        // custClr, custClrLst, custDash and custGeom share the "cust" stem. custClr is a prefix of
        // custClrLst.
        custClr = Namespace + "custClr";
        custClrLst = Namespace + "custClrLst";
        custDash = Namespace + "custDash";
        custGeom = Namespace + "custGeom";
        // "cx" and "cy" are separated by the cxn names (cxn, cxnLst, cxnSp, cxnSpLocks) because
        // ordinal order places "cxn..." between them.
        cx = Namespace + "cx";
        cxn = Namespace + "cxn";
        cxnLst = Namespace + "cxnLst";
        cxnSp = Namespace + "cxnSp";
        cxnSpLocks = Namespace + "cxnSpLocks";
        cy = Namespace + "cy";
        // Dimension holds the one-letter local name "d". It comes before "def" because "d" is a
        // prefix of every other "d..." literal.
        Dimension = Namespace + "d";
        // def, defPPr, defRPr and defTabSz share the "def" stem. In defPPr and defRPr the
        // uppercase "P" and "R" are part of the literal.
        def = Namespace + "def";
        defPPr = Namespace + "defPPr";
        defRPr = Namespace + "defRPr";
        defTabSz = Namespace + "defTabSz";
        descr = Namespace + "descr";
        dgm = Namespace + "dgm";
        // "dir" and "dirty" are separate names; "dir" is a prefix of "dirty".
        dir = Namespace + "dir";
        dirty = Namespace + "dirty";
        dist = Namespace + "dist";
        // dk1 and dk2 follow the same numbered pattern as bg1/bg2; the digit is part of the
        // literal.
        dk1 = Namespace + "dk1";
        dk2 = Namespace + "dk2";
        dpi = Namespace + "dpi";
        ds = Namespace + "ds";
        duotone = Namespace + "duotone";
        // dx, dy and dz are three two-letter names stored as written.
        dx = Namespace + "dx";
        dy = Namespace + "dy";
        dz = Namespace + "dz";
        // "ea" and "eaLnBrk" are separate names. latinLnBrk further down shares the "LnBrk" suffix
        // but is its own literal.
        ea = Namespace + "ea";
        eaLnBrk = Namespace + "eaLnBrk";
        // Six names start with "effect": effect, effectDag, effectLst, effectRef, effectStyle and
        // effectStyleLst. effectStyle is a prefix of effectStyleLst, so only whole-name comparison
        // separates them.
        effect = Namespace + "effect";
        effectDag = Namespace + "effectDag";
        effectLst = Namespace + "effectLst";
        effectRef = Namespace + "effectRef";
        effectStyle = Namespace + "effectStyle";
        effectStyleLst = Namespace + "effectStyleLst";
        // end, endA, endCxn, endParaRPr, endPos and endSnd are six separate names. They correspond
        // in spelling to the st, stA, stCxn and stPos group further down, but each is built
        // independently from its own literal.
        end = Namespace + "end";
        endA = Namespace + "endA";
        endCxn = Namespace + "endCxn";
        endParaRPr = Namespace + "endParaRPr";
        endPos = Namespace + "endPos";
        endSnd = Namespace + "endSnd";
        // "err" is a plain three-letter local name.
        err = Namespace + "err";
        // ext and extLst are separate; extraClrScheme and extraClrSchemeLst follow. "ext" is a
        // prefix of all of them.
        ext = Namespace + "ext";
        extLst = Namespace + "extLst";
        extraClrScheme = Namespace + "extraClrScheme";
        extraClrSchemeLst = Namespace + "extraClrSchemeLst";
        // extrusionClr, extrusionH and extrusionOk share a stem; the suffixes "H" and "Ok" are
        // part of each literal.
        extrusionClr = Namespace + "extrusionClr";
        extrusionH = Namespace + "extrusionH";
        extrusionOk = Namespace + "extrusionOk";
        fadeDir = Namespace + "fadeDir";
        fgClr = Namespace + "fgClr";
        // Six names start with "fill", from fill to fillToRect. fillRect and fillToRect differ
        // only by the "To" in the middle.
        fill = Namespace + "fill";
        fillOverlay = Namespace + "fillOverlay";
        fillRect = Namespace + "fillRect";
        fillRef = Namespace + "fillRef";
        fillStyleLst = Namespace + "fillStyleLst";
        fillToRect = Namespace + "fillToRect";
        // firstCol and firstRow pair with lastCol and lastRow further down.
        firstCol = Namespace + "firstCol";
        firstRow = Namespace + "firstRow";
        flatTx = Namespace + "flatTx";
        // fld and fmla are short literals stored as written.
        fld = Namespace + "fld";
        // flip, flipH and flipV are three names; flip alone is a prefix of the other two.
        flip = Namespace + "flip";
        flipH = Namespace + "flipH";
        flipV = Namespace + "flipV";
        fmla = Namespace + "fmla";
        fmtScheme = Namespace + "fmtScheme";
        folHlink = Namespace + "folHlink";
        // Five names start with "font": font, fontAlgn, fontRef, fontScale and fontScheme.
        // fontAlgn keeps the abbreviated spelling "Algn", like algn above.
        font = Namespace + "font";
        fontAlgn = Namespace + "fontAlgn";
        fontRef = Namespace + "fontRef";
        fontScale = Namespace + "fontScale";
        fontScheme = Namespace + "fontScheme";
        forceAA = Namespace + "forceAA";
        fov = Namespace + "fov";
        fromWordArt = Namespace + "fromWordArt";
        // GroupElement holds the one-letter local name "g". It sorts before "gamma" because "g" is
        // a prefix of every "g..." literal.
        GroupElement = Namespace + "g";
        gamma = Namespace + "gamma";
        // gd, gdLst and the four gdRef names (gdRefAng, gdRefR, gdRefX, gdRefY) share the "gd"
        // stem. Each suffix is part of its literal.
        gd = Namespace + "gd";
        gdLst = Namespace + "gdLst";
        gdRefAng = Namespace + "gdRefAng";
        gdRefR = Namespace + "gdRefR";
        gdRefX = Namespace + "gdRefX";
        gdRefY = Namespace + "gdRefY";
        glow = Namespace + "glow";
        // gradFill, grpFill, noFill, pattFill, solidFill and blipFill each hold a different
        // literal ending in "Fill". None of them is derived from fill.
        gradFill = Namespace + "gradFill";
        // graphic, graphicData, graphicFrame and graphicFrameLocks are four separate names.
        // graphic is a prefix of the others.
        graphic = Namespace + "graphic";
        graphicData = Namespace + "graphicData";
        graphicFrame = Namespace + "graphicFrame";
        graphicFrameLocks = Namespace + "graphicFrameLocks";
        // gray and grayscl are distinct; "grayscl" is spelled as written, not "grayscale".
        gray = Namespace + "gray";
        grayscl = Namespace + "grayscl";
        green = Namespace + "green";
        greenMod = Namespace + "greenMod";
        greenOff = Namespace + "greenOff";
        // gridCol and gridSpan share a stem; rowSpan further down is an unrelated literal.
        gridCol = Namespace + "gridCol";
        gridSpan = Namespace + "gridSpan";
        grow = Namespace + "grow";
        grpFill = Namespace + "grpFill";
        // grpSp, grpSpLocks and grpSpPr share the "grpSp" stem, and cNvGrpSpPr and nvGrpSpPr above
        // contain it too. Each is built from its own full literal.
        grpSp = Namespace + "grpSp";
        grpSpLocks = Namespace + "grpSpLocks";
        grpSpPr = Namespace + "grpSpPr";
        // gs and gsLst are separate names.
        gs = Namespace + "gs";
        gsLst = Namespace + "gsLst";
        // Height holds the one-letter local name "h". The two names that follow, hMerge and hR,
        // sort before "hangingPunct" because uppercase letters precede lowercase in ordinal order.
        Height = Namespace + "h";
        // hMerge pairs in spelling with vMerge further down; the leading letter is part of each
        // literal.
        hMerge = Namespace + "hMerge";
        // "hR" pairs in spelling with "wR" further down; the uppercase "R" is part of the literal.
        hR = Namespace + "hR";
        hangingPunct = Namespace + "hangingPunct";
        headEnd = Namespace + "headEnd";
        // header and headers differ only by a trailing "s". Both exist as fields, so choosing the
        // wrong one compiles and silently matches different nodes.
        header = Namespace + "header";
        headers = Namespace + "headers";
        hidden = Namespace + "hidden";
        highlight = Namespace + "highlight";
        highlightClick = Namespace + "highlightClick";
        history = Namespace + "history";
        // Five names start with "hlink": hlink, hlinkClick, hlinkHover and hlinkMouseOver, plus
        // folHlink above, which holds a different literal with an uppercase "H".
        hlink = Namespace + "hlink";
        hlinkClick = Namespace + "hlinkClick";
        hlinkHover = Namespace + "hlinkHover";
        hlinkMouseOver = Namespace + "hlinkMouseOver";
        horzOverflow = Namespace + "horzOverflow";
        // hsl and hslClr are separate names, and hue, hueMod and hueOff follow the base, Mod, Off
        // pattern.
        hsl = Namespace + "hsl";
        hslClr = Namespace + "hslClr";
        hue = Namespace + "hue";
        hueMod = Namespace + "hueMod";
        hueOff = Namespace + "hueOff";
        // Italic holds the one-letter local name "i". It precedes "id" and "idx" because "i" is a
        // prefix of both.
        Italic = Namespace + "i";
        // id and idx are separate names; "id" is a prefix of "idx".
        id = Namespace + "id";
        idx = Namespace + "idx";
        indent = Namespace + "indent";
        // innerShdw pairs in spelling with outerShdw and prstShdw; each is its own literal.
        innerShdw = Namespace + "innerShdw";
        // insideH and insideV share a stem; the final letter is part of each literal.
        insideH = Namespace + "insideH";
        insideV = Namespace + "insideV";
        // inv, invGamma and invalidUrl share the "inv" prefix. invGamma sorts before invalidUrl
        // because uppercase "G" precedes lowercase "a".
        inv = Namespace + "inv";
        invGamma = Namespace + "invGamma";
        invalidUrl = Namespace + "invalidUrl";
        isComment = Namespace + "isComment";
        // kern and kumimoji are plain literals; kx and ky follow as two-letter names.
        kern = Namespace + "kern";
        kumimoji = Namespace + "kumimoji";
        kx = Namespace + "kx";
        ky = Namespace + "ky";
        // Line holds the one-letter local name "l". It is distinct from lin and ln further down,
        // which are separate literals. lIns comes next because uppercase "I" sorts before the
        // lowercase letters.
        Line = Namespace + "l";
        lIns = Namespace + "lIns";
        lang = Namespace + "lang";
        // lastClr, lastCol and lastRow share a stem; lastCol and lastRow pair with firstCol and
        // firstRow above.
        lastClr = Namespace + "lastClr";
        lastCol = Namespace + "lastCol";
        lastRow = Namespace + "lastRow";
        // lat and latin are separate names, and latinLnBrk is a third. "lat" is a prefix of both
        // longer ones.
        lat = Namespace + "lat";
        latin = Namespace + "latin";
        latinLnBrk = Namespace + "latinLnBrk";
        left = Namespace + "left";
        len = Namespace + "len";
        lightRig = Namespace + "lightRig";
        lim = Namespace + "lim";
        lin = Namespace + "lin";
        // Thirteen names start with "ln", from ln to lnTo. lnBlToTr and lnTlToBr spell out the
        // direction with "To", while tl2br and tr2bl further down use a digit. These are four
        // unrelated literals.
        ln = Namespace + "ln";
        lnB = Namespace + "lnB";
        lnBlToTr = Namespace + "lnBlToTr";
        lnDef = Namespace + "lnDef";
        lnL = Namespace + "lnL";
        lnR = Namespace + "lnR";
        lnRef = Namespace + "lnRef";
        // lnSpc and lnSpcReduction are separate names; lnSpc is a prefix of the longer one.
        lnSpc = Namespace + "lnSpc";
        lnSpcReduction = Namespace + "lnSpcReduction";
        lnStyleLst = Namespace + "lnStyleLst";
        lnT = Namespace + "lnT";
        lnTlToBr = Namespace + "lnTlToBr";
        lnTo = Namespace + "lnTo";
        lon = Namespace + "lon";
        // lstStyle is spelled with "lst" at the front, unlike the "...Lst" names that carry it as
        // a suffix.
        lstStyle = Namespace + "lstStyle";
        // lt1 and lt2 follow the numbered pattern of bg1/bg2 and dk1/dk2.
        lt1 = Namespace + "lt1";
        lt2 = Namespace + "lt2";
        // lum, lumMod and lumOff follow the base, Mod, Off pattern.
        lum = Namespace + "lum";
        lumMod = Namespace + "lumMod";
        lumOff = Namespace + "lumOff";
        // lvl stands alone, and nine numbered names follow, lvl1pPr to lvl9pPr. There is no loop
        // or array: a tenth level would need its own declaration and its own assignment line, like
        // these nine.
        lvl = Namespace + "lvl";
        lvl1pPr = Namespace + "lvl1pPr";
        lvl2pPr = Namespace + "lvl2pPr";
        lvl3pPr = Namespace + "lvl3pPr";
        lvl4pPr = Namespace + "lvl4pPr";
        lvl5pPr = Namespace + "lvl5pPr";
        lvl6pPr = Namespace + "lvl6pPr";
        lvl7pPr = Namespace + "lvl7pPr";
        lvl8pPr = Namespace + "lvl8pPr";
        lvl9pPr = Namespace + "lvl9pPr";
        // majorFont and minorFont (further down) are two separate names; the ordinal order puts
        // majorFont before the "mar" names.
        majorFont = Namespace + "majorFont";
        // marB, marL, marR and marT end in a single uppercase letter. The letters B, L, R, T also
        // end bIns, lIns, rIns and tIns, but those are separate literals.
        marB = Namespace + "marB";
        marL = Namespace + "marL";
        marR = Namespace + "marR";
        marT = Namespace + "marT";
        // masterClrMapping and overrideClrMapping share the "ClrMapping" suffix but are
        // independent literals.
        masterClrMapping = Namespace + "masterClrMapping";
        // maxAng, maxR, maxX and maxY match minAng, minR, minX and minY in their suffixes. Each of
        // the eight is a separate field.
        maxAng = Namespace + "maxAng";
        maxR = Namespace + "maxR";
        maxX = Namespace + "maxX";
        maxY = Namespace + "maxY";
        minAng = Namespace + "minAng";
        minR = Namespace + "minR";
        minX = Namespace + "minX";
        minY = Namespace + "minY";
        minorFont = Namespace + "minorFont";
        // miter and moveTo are plain literals; moveTo is one of the "...To" path names.
        miter = Namespace + "miter";
        moveTo = Namespace + "moveTo";
        // Number holds the one-letter local name "n". It sorts before "name" because "n" is a
        // prefix of every "n..." literal.
        Number = Namespace + "n";
        name = Namespace + "name";
        neCell = Namespace + "neCell";
        // Fifteen names start with "no", from noAdjustHandles to noUngrp, excluding norm and the
        // names after it. They differ only in what follows "no".
        noAdjustHandles = Namespace + "noAdjustHandles";
        noAutofit = Namespace + "noAutofit";
        noChangeArrowheads = Namespace + "noChangeArrowheads";
        noChangeAspect = Namespace + "noChangeAspect";
        noChangeShapeType = Namespace + "noChangeShapeType";
        noCrop = Namespace + "noCrop";
        noDrilldown = Namespace + "noDrilldown";
        noEditPoints = Namespace + "noEditPoints";
        noFill = Namespace + "noFill";
        noGrp = Namespace + "noGrp";
        noMove = Namespace + "noMove";
        noProof = Namespace + "noProof";
        noResize = Namespace + "noResize";
        noRot = Namespace + "noRot";
        noSelect = Namespace + "noSelect";
        noTextEdit = Namespace + "noTextEdit";
        noUngrp = Namespace + "noUngrp";
        // norm, normAutofit and normalizeH share the "norm" prefix. normAutofit sorts before
        // normalizeH because uppercase "A" precedes lowercase "a".
        norm = Namespace + "norm";
        normAutofit = Namespace + "normAutofit";
        normalizeH = Namespace + "normalizeH";
        // numCol and the nv names follow; numCol sorts before "nv" because "u" precedes "v".
        numCol = Namespace + "numCol";
        // The five "nv" names are spelled without the leading "c" used by the six "cNv" names
        // above, so they are different literals.
        nvCxnSpPr = Namespace + "nvCxnSpPr";
        nvGraphicFramePr = Namespace + "nvGraphicFramePr";
        nvGrpSpPr = Namespace + "nvGrpSpPr";
        nvPicPr = Namespace + "nvPicPr";
        nvSpPr = Namespace + "nvSpPr";
        // nwCell is one of four cell names: neCell (above), nwCell, seCell and swCell. Each is a
        // separate literal.
        nwCell = Namespace + "nwCell";
        objectDefaults = Namespace + "objectDefaults";
        // off and outerShdw sit apart from chOff and relOff; "off" is a literal of its own.
        off = Namespace + "off";
        outerShdw = Namespace + "outerShdw";
        overrideClrMapping = Namespace + "overrideClrMapping";
        // Paragraph holds the one-letter local name "p", and pPr right after it is a different
        // literal. "p" sorts before "pPr" as a prefix, and "pPr" before "panose" because uppercase
        // "P" precedes lowercase "a".
        Paragraph = Namespace + "p";
        pPr = Namespace + "pPr";
        panose = Namespace + "panose";
        // path and pathLst are separate; pattFill sorts after pathLst because "t" follows "h".
        path = Namespace + "path";
        pathLst = Namespace + "pathLst";
        pattFill = Namespace + "pattFill";
        // pic and picLocks share the "pic" prefix, which also appears inside cNvPicPr and nvPicPr.
        pic = Namespace + "pic";
        picLocks = Namespace + "picLocks";
        pitchFamily = Namespace + "pitchFamily";
        pos = Namespace + "pos";
        preferRelativeResize = Namespace + "preferRelativeResize";
        // Eight names start with "prst": prst, prstClr, prstDash, prstGeom, prstMaterial, prstShdw
        // and prstTxWarp, plus prst alone. prst is a prefix of the other seven.
        prst = Namespace + "prst";
        prstClr = Namespace + "prstClr";
        prstDash = Namespace + "prstDash";
        prstGeom = Namespace + "prstGeom";
        prstMaterial = Namespace + "prstMaterial";
        prstShdw = Namespace + "prstShdw";
        prstTxWarp = Namespace + "prstTxWarp";
        // "pt" is a two-letter literal stored as written.
        pt = Namespace + "pt";
        quadBezTo = Namespace + "quadBezTo";
        // quickTimeFile pairs in form with audioFile, videoFile and wavAudioFile; each is a
        // separate literal.
        quickTimeFile = Namespace + "quickTimeFile";
        // RunElement holds the one-letter local name "r". rIns and rPr come next because uppercase
        // letters sort before "rad".
        RunElement = Namespace + "r";
        rIns = Namespace + "rIns";
        rPr = Namespace + "rPr";
        rad = Namespace + "rad";
        // rect and the other Rect names (fillRect, fillToRect, srcRect, tileRect) are distinct
        // literals; only whole-name comparison tells them apart.
        rect = Namespace + "rect";
        // red, redMod and redOff follow the base, Mod, Off pattern.
        red = Namespace + "red";
        redMod = Namespace + "redMod";
        redOff = Namespace + "redOff";
        reflection = Namespace + "reflection";
        // relOff is a separate literal from off and chOff.
        relOff = Namespace + "relOff";
        rev = Namespace + "rev";
        rig = Namespace + "rig";
        right = Namespace + "right";
        // rot and rotWithShape are separate names; rot is a prefix of the longer one.
        rot = Namespace + "rot";
        rotWithShape = Namespace + "rotWithShape";
        round = Namespace + "round";
        // rowSpan and gridSpan both end in "Span" but are unrelated literals.
        rowSpan = Namespace + "rowSpan";
        // rtl and rtlCol are separate names.
        rtl = Namespace + "rtl";
        rtlCol = Namespace + "rtlCol";
        // sat, satMod and satOff follow the base, Mod, Off pattern.
        sat = Namespace + "sat";
        satMod = Namespace + "satMod";
        satOff = Namespace + "satOff";
        scaled = Namespace + "scaled";
        scene3d = Namespace + "scene3d";
        // Five color names with different prefixes appear in this run and nearby: schemeClr,
        // scrgbClr, srgbClr, sysClr and prstClr. "scrgbClr" and "srgbClr" differ by one letter, so
        // a typo between them compiles and selects a different name.
        schemeClr = Namespace + "schemeClr";
        scrgbClr = Namespace + "scrgbClr";
        script = Namespace + "script";
        seCell = Namespace + "seCell";
        seriesIdx = Namespace + "seriesIdx";
        shade = Namespace + "shade";
        smtClean = Namespace + "smtClean";
        // smtClean and smtId share a stem; smtId sorts after smtClean because "I" follows "C".
        smtId = Namespace + "smtId";
        snd = Namespace + "snd";
        softEdge = Namespace + "softEdge";
        solidFill = Namespace + "solidFill";
        // sp, sp3d, spAutoFit, spDef, spLocks and spPr share the "sp" prefix. "sp3d" sorts before
        // "spAutoFit" because digits precede letters.
        sp = Namespace + "sp";
        sp3d = Namespace + "sp3d";
        spAutoFit = Namespace + "spAutoFit";
        spDef = Namespace + "spDef";
        spLocks = Namespace + "spLocks";
        spPr = Namespace + "spPr";
        // Seven names start with "spc": spc, spcAft, spcBef, spcCol, spcFirstLastPara, spcPct and
        // spcPts. spcPct and spcPts differ in their last two letters.
        spc = Namespace + "spc";
        spcAft = Namespace + "spcAft";
        spcBef = Namespace + "spcBef";
        spcCol = Namespace + "spcCol";
        spcFirstLastPara = Namespace + "spcFirstLastPara";
        spcPct = Namespace + "spcPct";
        spcPts = Namespace + "spcPts";
        srcRect = Namespace + "srcRect";
        srgbClr = Namespace + "srgbClr";
        // st, stA, stAng, stCxn and stPos share the "st" prefix. stA is a prefix of stAng, and
        // both are separate names.
        st = Namespace + "st";
        stA = Namespace + "stA";
        stAng = Namespace + "stAng";
        stCxn = Namespace + "stCxn";
        stPos = Namespace + "stPos";
        // startAt, stretch, strike, stroke, style, styleId and styleName follow in ordinal order.
        // "style" is a prefix of styleId and styleName.
        startAt = Namespace + "startAt";
        stretch = Namespace + "stretch";
        strike = Namespace + "strike";
        stroke = Namespace + "stroke";
        style = Namespace + "style";
        styleId = Namespace + "styleId";
        styleName = Namespace + "styleName";
        swAng = Namespace + "swAng";
        swCell = Namespace + "swCell";
        // sx and sy are two-letter literals like kx/ky above and tx/ty below; each is stored
        // exactly as written.
        sx = Namespace + "sx";
        sy = Namespace + "sy";
        sym = Namespace + "sym";
        sysClr = Namespace + "sysClr";
        // "sz" is a two-letter literal; the bu names above use "Sz" with an uppercase "S" inside
        // longer literals.
        sz = Namespace + "sz";
        // Text holds the one-letter local name "t". tIns follows because uppercase "I" precedes
        // lowercase "a" in "tab".
        Text = Namespace + "t";
        tIns = Namespace + "tIns";
        // tab and tabLst are separate; tableStyle and tableStyleId come after them. tableStyle is
        // a prefix of tableStyleId.
        tab = Namespace + "tab";
        tabLst = Namespace + "tabLst";
        tableStyle = Namespace + "tableStyle";
        tableStyleId = Namespace + "tableStyleId";
        tailEnd = Namespace + "tailEnd";
        // Six names start with "tbl": tbl, tblBg, tblGrid, tblPr, tblStyle and tblStyleLst.
        // tblStyle and tableStyle are different literals.
        tbl = Namespace + "tbl";
        tblBg = Namespace + "tblBg";
        tblGrid = Namespace + "tblGrid";
        tblPr = Namespace + "tblPr";
        tblStyle = Namespace + "tblStyle";
        tblStyleLst = Namespace + "tblStyleLst";
        // tc, tcBdr, tcPr, tcStyle and tcTxStyle share the "tc" prefix.
        tc = Namespace + "tc";
        tcBdr = Namespace + "tcBdr";
        tcPr = Namespace + "tcPr";
        tcStyle = Namespace + "tcStyle";
        tcTxStyle = Namespace + "tcTxStyle";
        tgtFrame = Namespace + "tgtFrame";
        // theme, themeElements, themeManager and themeOverride share a stem; theme is a prefix of
        // the other three.
        theme = Namespace + "theme";
        themeElements = Namespace + "themeElements";
        themeManager = Namespace + "themeManager";
        themeOverride = Namespace + "themeOverride";
        thresh = Namespace + "thresh";
        tile = Namespace + "tile";
        tileRect = Namespace + "tileRect";
        time = Namespace + "time";
        tint = Namespace + "tint";
        title = Namespace + "title";
        // tl2br and tr2bl use a digit in the middle of the literal, unlike lnTlToBr and lnBlToTr
        // above.
        tl2br = Namespace + "tl2br";
        tooltip = Namespace + "tooltip";
        top = Namespace + "top";
        // tr, tr2bl and track are three names; "tr" is a prefix of both longer ones.
        tr = Namespace + "tr";
        tr2bl = Namespace + "tr2bl";
        track = Namespace + "track";
        // tx, tx1, tx2, txBody, txBox, txDef and txSp share the "tx" prefix. tx1 and tx2 sort
        // first among them because digits precede letters.
        tx = Namespace + "tx";
        tx1 = Namespace + "tx1";
        tx2 = Namespace + "tx2";
        txBody = Namespace + "txBody";
        txBox = Namespace + "txBox";
        txDef = Namespace + "txDef";
        txSp = Namespace + "txSp";
        ty = Namespace + "ty";
        // type and typeface are separate names; "type" is a prefix of "typeface".
        type = Namespace + "type";
        typeface = Namespace + "typeface";
        // Underline holds the one-letter local name "u". uFill, uFillTx, uLn and uLnTx come next
        // because uppercase letters sort before "up".
        Underline = Namespace + "u";
        uFill = Namespace + "uFill";
        uFillTx = Namespace + "uFillTx";
        uLn = Namespace + "uLn";
        uLnTx = Namespace + "uLnTx";
        // up and upright are separate; "up" is a prefix of "upright".
        up = Namespace + "up";
        upright = Namespace + "upright";
        uri = Namespace + "uri";
        // useA and useSpRect share the "use" prefix; CT_GvmlUseShapeRectangle further down is a
        // ComplexTypeReference, not an XName.
        useA = Namespace + "useA";
        useSpRect = Namespace + "useSpRect";
        // vMerge pairs with hMerge above. It sorts before "val" because uppercase "M" precedes
        // lowercase "a".
        vMerge = Namespace + "vMerge";
        val = Namespace + "val";
        // vert and vertOverflow are separate; horzOverflow above is the matching spelling with a
        // different stem.
        vert = Namespace + "vert";
        vertOverflow = Namespace + "vertOverflow";
        videoFile = Namespace + "videoFile";
        // Width holds the one-letter local name "w". wR follows because uppercase "R" sorts before
        // "wavAudioFile".
        Width = Namespace + "w";
        wR = Namespace + "wR";
        wavAudioFile = Namespace + "wavAudioFile";
        wholeTbl = Namespace + "wholeTbl";
        wrap = Namespace + "wrap";
        // XCoordinate holds the one-letter local name "x", sorting before "xfrm" because "x" is
        // its prefix.
        XCoordinate = Namespace + "x";
        xfrm = Namespace + "xfrm";
        // YCoordinate holds the one-letter local name "y".
        YCoordinate = Namespace + "y";
        // ZOrder holds the one-letter local name "z" and sorts before "zoom".
        ZOrder = Namespace + "z";
        // Last XName assignment. The CT_ lines that follow each cast Namespace plus a "CT_"
        // literal to ComplexTypeReference, and none of them reads any field other than Namespace.
        zoom = Namespace + "zoom";
        // ComplexType "CT_AudioFile"
        CT_AudioFile = (ComplexTypeReference)(Namespace + "CT_AudioFile");
        // ComplexType "CT_VideoFile"
        CT_VideoFile = (ComplexTypeReference)(Namespace + "CT_VideoFile");
        // ComplexType "CT_QuickTimeFile"
        CT_QuickTimeFile = (ComplexTypeReference)(Namespace + "CT_QuickTimeFile");
        // ComplexType "CT_AudioCDTime"
        CT_AudioCDTime = (ComplexTypeReference)(Namespace + "CT_AudioCDTime");
        // ComplexType "CT_AudioCD"
        CT_AudioCD = (ComplexTypeReference)(Namespace + "CT_AudioCD");
        // ComplexType "CT_ColorScheme"
        CT_ColorScheme = (ComplexTypeReference)(Namespace + "CT_ColorScheme");
        // ComplexType "CT_CustomColor"
        CT_CustomColor = (ComplexTypeReference)(Namespace + "CT_CustomColor");
        // ComplexType "CT_SupplementalFont"
        CT_SupplementalFont = (ComplexTypeReference)(Namespace + "CT_SupplementalFont");
        // ComplexType "CT_CustomColorList"
        CT_CustomColorList = (ComplexTypeReference)(Namespace + "CT_CustomColorList");
        // ComplexType "CT_FontCollection"
        CT_FontCollection = (ComplexTypeReference)(Namespace + "CT_FontCollection");
        // ComplexType "CT_EffectStyleItem"
        CT_EffectStyleItem = (ComplexTypeReference)(Namespace + "CT_EffectStyleItem");
        // ComplexType "CT_FontScheme"
        CT_FontScheme = (ComplexTypeReference)(Namespace + "CT_FontScheme");
        // ComplexType "CT_FillStyleList"
        CT_FillStyleList = (ComplexTypeReference)(Namespace + "CT_FillStyleList");
        // ComplexType "CT_LineStyleList"
        CT_LineStyleList = (ComplexTypeReference)(Namespace + "CT_LineStyleList");
        // ComplexType "CT_EffectStyleList"
        CT_EffectStyleList = (ComplexTypeReference)(Namespace + "CT_EffectStyleList");
        // ComplexType "CT_BackgroundFillStyleList"
        CT_BackgroundFillStyleList = (ComplexTypeReference)(Namespace + "CT_BackgroundFillStyleList");
        // ComplexType "CT_StyleMatrix"
        CT_StyleMatrix = (ComplexTypeReference)(Namespace + "CT_StyleMatrix");
        // ComplexType "CT_BaseStyles"
        CT_BaseStyles = (ComplexTypeReference)(Namespace + "CT_BaseStyles");
        // ComplexType "CT_OfficeArtExtension"
        CT_OfficeArtExtension = (ComplexTypeReference)(Namespace + "CT_OfficeArtExtension");
        // ComplexType "CT_Angle"
        CT_Angle = (ComplexTypeReference)(Namespace + "CT_Angle");
        // ComplexType "CT_PositiveFixedAngle"
        CT_PositiveFixedAngle = (ComplexTypeReference)(Namespace + "CT_PositiveFixedAngle");
        // ComplexType "CT_Percentage"
        CT_Percentage = (ComplexTypeReference)(Namespace + "CT_Percentage");
        // ComplexType "CT_PositivePercentage"
        CT_PositivePercentage = (ComplexTypeReference)(Namespace + "CT_PositivePercentage");
        // ComplexType "CT_FixedPercentage"
        CT_FixedPercentage = (ComplexTypeReference)(Namespace + "CT_FixedPercentage");
        // ComplexType "CT_PositiveFixedPercentage"
        CT_PositiveFixedPercentage = (ComplexTypeReference)(Namespace + "CT_PositiveFixedPercentage");
        // ComplexType "CT_Ratio"
        CT_Ratio = (ComplexTypeReference)(Namespace + "CT_Ratio");
        // ComplexType "CT_Point2D"
        CT_Point2D = (ComplexTypeReference)(Namespace + "CT_Point2D");
        // ComplexType "CT_PositiveSize2D"
        CT_PositiveSize2D = (ComplexTypeReference)(Namespace + "CT_PositiveSize2D");
        // ComplexType "CT_ComplementTransform"
        CT_ComplementTransform = (ComplexTypeReference)(Namespace + "CT_ComplementTransform");
        // ComplexType "CT_InverseTransform"
        CT_InverseTransform = (ComplexTypeReference)(Namespace + "CT_InverseTransform");
        // ComplexType "CT_GrayscaleTransform"
        CT_GrayscaleTransform = (ComplexTypeReference)(Namespace + "CT_GrayscaleTransform");
        // ComplexType "CT_GammaTransform"
        CT_GammaTransform = (ComplexTypeReference)(Namespace + "CT_GammaTransform");
        // ComplexType "CT_InverseGammaTransform"
        CT_InverseGammaTransform = (ComplexTypeReference)(Namespace + "CT_InverseGammaTransform");
        // ComplexType "CT_ScRgbColor"
        CT_ScRgbColor = (ComplexTypeReference)(Namespace + "CT_ScRgbColor");
        // ComplexType "CT_SRgbColor"
        CT_SRgbColor = (ComplexTypeReference)(Namespace + "CT_SRgbColor");
        // ComplexType "CT_HslColor"
        CT_HslColor = (ComplexTypeReference)(Namespace + "CT_HslColor");
        // ComplexType "CT_SystemColor"
        CT_SystemColor = (ComplexTypeReference)(Namespace + "CT_SystemColor");
        // ComplexType "CT_SchemeColor"
        CT_SchemeColor = (ComplexTypeReference)(Namespace + "CT_SchemeColor");
        // ComplexType "CT_PresetColor"
        CT_PresetColor = (ComplexTypeReference)(Namespace + "CT_PresetColor");
        // ComplexType "CT_OfficeArtExtensionList"
        CT_OfficeArtExtensionList = (ComplexTypeReference)(Namespace + "CT_OfficeArtExtensionList");
        // ComplexType "CT_Scale2D"
        CT_Scale2D = (ComplexTypeReference)(Namespace + "CT_Scale2D");
        // ComplexType "CT_Transform2D"
        CT_Transform2D = (ComplexTypeReference)(Namespace + "CT_Transform2D");
        // ComplexType "CT_GroupTransform2D"
        CT_GroupTransform2D = (ComplexTypeReference)(Namespace + "CT_GroupTransform2D");
        // ComplexType "CT_Point3D"
        CT_Point3D = (ComplexTypeReference)(Namespace + "CT_Point3D");
        // ComplexType "CT_Vector3D"
        CT_Vector3D = (ComplexTypeReference)(Namespace + "CT_Vector3D");
        // ComplexType "CT_SphereCoords"
        CT_SphereCoords = (ComplexTypeReference)(Namespace + "CT_SphereCoords");
        // ComplexType "CT_RelativeRect"
        CT_RelativeRect = (ComplexTypeReference)(Namespace + "CT_RelativeRect");
        // ComplexType "CT_Color"
        CT_Color = (ComplexTypeReference)(Namespace + "CT_Color");
        // ComplexType "CT_ColorMRU"
        CT_ColorMRU = (ComplexTypeReference)(Namespace + "CT_ColorMRU");
        // ComplexType "CT_EmbeddedWAVAudioFile"
        CT_EmbeddedWAVAudioFile = (ComplexTypeReference)(Namespace + "CT_EmbeddedWAVAudioFile");
        // ComplexType "CT_Hyperlink"
        CT_Hyperlink = (ComplexTypeReference)(Namespace + "CT_Hyperlink");
        // ComplexType "CT_ConnectorLocking"
        CT_ConnectorLocking = (ComplexTypeReference)(Namespace + "CT_ConnectorLocking");
        // ComplexType "CT_ShapeLocking"
        CT_ShapeLocking = (ComplexTypeReference)(Namespace + "CT_ShapeLocking");
        // ComplexType "CT_PictureLocking"
        CT_PictureLocking = (ComplexTypeReference)(Namespace + "CT_PictureLocking");
        // ComplexType "CT_GroupLocking"
        CT_GroupLocking = (ComplexTypeReference)(Namespace + "CT_GroupLocking");
        // ComplexType "CT_GraphicalObjectFrameLocking"
        CT_GraphicalObjectFrameLocking = (ComplexTypeReference)(Namespace + "CT_GraphicalObjectFrameLocking");
        // ComplexType "CT_ContentPartLocking"
        CT_ContentPartLocking = (ComplexTypeReference)(Namespace + "CT_ContentPartLocking");
        // ComplexType "CT_NonVisualDrawingProps"
        CT_NonVisualDrawingProps = (ComplexTypeReference)(Namespace + "CT_NonVisualDrawingProps");
        // ComplexType "CT_NonVisualDrawingShapeProps"
        CT_NonVisualDrawingShapeProps = (ComplexTypeReference)(Namespace + "CT_NonVisualDrawingShapeProps");
        // ComplexType "CT_NonVisualConnectorProperties"
        CT_NonVisualConnectorProperties = (ComplexTypeReference)(Namespace + "CT_NonVisualConnectorProperties");
        // ComplexType "CT_NonVisualPictureProperties"
        CT_NonVisualPictureProperties = (ComplexTypeReference)(Namespace + "CT_NonVisualPictureProperties");
        // ComplexType "CT_NonVisualGroupDrawingShapeProps"
        CT_NonVisualGroupDrawingShapeProps = (ComplexTypeReference)(Namespace + "CT_NonVisualGroupDrawingShapeProps");
        // ComplexType "CT_NonVisualGraphicFrameProperties"
        CT_NonVisualGraphicFrameProperties = (ComplexTypeReference)(Namespace + "CT_NonVisualGraphicFrameProperties");
        // ComplexType "CT_NonVisualContentPartProperties"
        CT_NonVisualContentPartProperties = (ComplexTypeReference)(Namespace + "CT_NonVisualContentPartProperties");
        // ComplexType "CT_GraphicalObjectData"
        CT_GraphicalObjectData = (ComplexTypeReference)(Namespace + "CT_GraphicalObjectData");
        // ComplexType "CT_GraphicalObject"
        CT_GraphicalObject = (ComplexTypeReference)(Namespace + "CT_GraphicalObject");
        // ComplexType "CT_AnimationDgmElement"
        CT_AnimationDgmElement = (ComplexTypeReference)(Namespace + "CT_AnimationDgmElement");
        // ComplexType "CT_AnimationChartElement"
        CT_AnimationChartElement = (ComplexTypeReference)(Namespace + "CT_AnimationChartElement");
        // ComplexType "CT_AnimationElementChoice"
        CT_AnimationElementChoice = (ComplexTypeReference)(Namespace + "CT_AnimationElementChoice");
        // ComplexType "CT_AnimationDgmBuildProperties"
        CT_AnimationDgmBuildProperties = (ComplexTypeReference)(Namespace + "CT_AnimationDgmBuildProperties");
        // ComplexType "CT_AnimationChartBuildProperties"
        CT_AnimationChartBuildProperties = (ComplexTypeReference)(Namespace + "CT_AnimationChartBuildProperties");
        // ComplexType "CT_AnimationGraphicalObjectBuildProperties"
        CT_AnimationGraphicalObjectBuildProperties = (ComplexTypeReference)(Namespace + "CT_AnimationGraphicalObjectBuildProperties");
        // ComplexType "CT_BackgroundFormatting"
        CT_BackgroundFormatting = (ComplexTypeReference)(Namespace + "CT_BackgroundFormatting");
        // ComplexType "CT_WholeE2oFormatting"
        CT_WholeE2oFormatting = (ComplexTypeReference)(Namespace + "CT_WholeE2oFormatting");
        // ComplexType "CT_GvmlUseShapeRectangle"
        CT_GvmlUseShapeRectangle = (ComplexTypeReference)(Namespace + "CT_GvmlUseShapeRectangle");
        // ComplexType "CT_GvmlTextShape"
        CT_GvmlTextShape = (ComplexTypeReference)(Namespace + "CT_GvmlTextShape");
        // ComplexType "CT_GvmlShapeNonVisual"
        CT_GvmlShapeNonVisual = (ComplexTypeReference)(Namespace + "CT_GvmlShapeNonVisual");
        // ComplexType "CT_GvmlShape"
        CT_GvmlShape = (ComplexTypeReference)(Namespace + "CT_GvmlShape");
        // ComplexType "CT_GvmlConnectorNonVisual"
        CT_GvmlConnectorNonVisual = (ComplexTypeReference)(Namespace + "CT_GvmlConnectorNonVisual");
        // ComplexType "CT_GvmlConnector"
        CT_GvmlConnector = (ComplexTypeReference)(Namespace + "CT_GvmlConnector");
        // ComplexType "CT_GvmlPictureNonVisual"
        CT_GvmlPictureNonVisual = (ComplexTypeReference)(Namespace + "CT_GvmlPictureNonVisual");
        // ComplexType "CT_GvmlPicture"
        CT_GvmlPicture = (ComplexTypeReference)(Namespace + "CT_GvmlPicture");
        // ComplexType "CT_GvmlGraphicFrameNonVisual"
        CT_GvmlGraphicFrameNonVisual = (ComplexTypeReference)(Namespace + "CT_GvmlGraphicFrameNonVisual");
        // ComplexType "CT_GvmlGraphicalObjectFrame"
        CT_GvmlGraphicalObjectFrame = (ComplexTypeReference)(Namespace + "CT_GvmlGraphicalObjectFrame");
        // ComplexType "CT_GvmlGroupShapeNonVisual"
        CT_GvmlGroupShapeNonVisual = (ComplexTypeReference)(Namespace + "CT_GvmlGroupShapeNonVisual");
        // ComplexType "CT_GvmlGroupShape"
        CT_GvmlGroupShape = (ComplexTypeReference)(Namespace + "CT_GvmlGroupShape");
        // ComplexType "CT_Camera"
        CT_Camera = (ComplexTypeReference)(Namespace + "CT_Camera");
        // ComplexType "CT_LightRig"
        CT_LightRig = (ComplexTypeReference)(Namespace + "CT_LightRig");
        // ComplexType "CT_Scene3D"
        CT_Scene3D = (ComplexTypeReference)(Namespace + "CT_Scene3D");
        // ComplexType "CT_Backdrop"
        CT_Backdrop = (ComplexTypeReference)(Namespace + "CT_Backdrop");
        // ComplexType "CT_Bevel"
        CT_Bevel = (ComplexTypeReference)(Namespace + "CT_Bevel");
        // ComplexType "CT_Shape3D"
        CT_Shape3D = (ComplexTypeReference)(Namespace + "CT_Shape3D");
        // ComplexType "CT_FlatText"
        CT_FlatText = (ComplexTypeReference)(Namespace + "CT_FlatText");
        // ComplexType "CT_AlphaBiLevelEffect"
        CT_AlphaBiLevelEffect = (ComplexTypeReference)(Namespace + "CT_AlphaBiLevelEffect");
        // ComplexType "CT_AlphaCeilingEffect"
        CT_AlphaCeilingEffect = (ComplexTypeReference)(Namespace + "CT_AlphaCeilingEffect");
        // ComplexType "CT_AlphaFloorEffect"
        CT_AlphaFloorEffect = (ComplexTypeReference)(Namespace + "CT_AlphaFloorEffect");
        // ComplexType "CT_AlphaInverseEffect"
        CT_AlphaInverseEffect = (ComplexTypeReference)(Namespace + "CT_AlphaInverseEffect");
        // ComplexType "CT_AlphaModulateFixedEffect"
        CT_AlphaModulateFixedEffect = (ComplexTypeReference)(Namespace + "CT_AlphaModulateFixedEffect");
        // ComplexType "CT_AlphaOutsetEffect"
        CT_AlphaOutsetEffect = (ComplexTypeReference)(Namespace + "CT_AlphaOutsetEffect");
        // ComplexType "CT_AlphaReplaceEffect"
        CT_AlphaReplaceEffect = (ComplexTypeReference)(Namespace + "CT_AlphaReplaceEffect");
        // ComplexType "CT_BiLevelEffect"
        CT_BiLevelEffect = (ComplexTypeReference)(Namespace + "CT_BiLevelEffect");
        // ComplexType "CT_BlurEffect"
        CT_BlurEffect = (ComplexTypeReference)(Namespace + "CT_BlurEffect");
        // ComplexType "CT_ColorChangeEffect"
        CT_ColorChangeEffect = (ComplexTypeReference)(Namespace + "CT_ColorChangeEffect");
        // ComplexType "CT_ColorReplaceEffect"
        CT_ColorReplaceEffect = (ComplexTypeReference)(Namespace + "CT_ColorReplaceEffect");
        // ComplexType "CT_DuotoneEffect"
        CT_DuotoneEffect = (ComplexTypeReference)(Namespace + "CT_DuotoneEffect");
        // ComplexType "CT_GlowEffect"
        CT_GlowEffect = (ComplexTypeReference)(Namespace + "CT_GlowEffect");
        // ComplexType "CT_GrayscaleEffect"
        CT_GrayscaleEffect = (ComplexTypeReference)(Namespace + "CT_GrayscaleEffect");
        // ComplexType "CT_HSLEffect"
        CT_HSLEffect = (ComplexTypeReference)(Namespace + "CT_HSLEffect");
        // ComplexType "CT_InnerShadowEffect"
        CT_InnerShadowEffect = (ComplexTypeReference)(Namespace + "CT_InnerShadowEffect");
        // ComplexType "CT_LuminanceEffect"
        CT_LuminanceEffect = (ComplexTypeReference)(Namespace + "CT_LuminanceEffect");
        // ComplexType "CT_OuterShadowEffect"
        CT_OuterShadowEffect = (ComplexTypeReference)(Namespace + "CT_OuterShadowEffect");
        // ComplexType "CT_PresetShadowEffect"
        CT_PresetShadowEffect = (ComplexTypeReference)(Namespace + "CT_PresetShadowEffect");
        // ComplexType "CT_ReflectionEffect"
        CT_ReflectionEffect = (ComplexTypeReference)(Namespace + "CT_ReflectionEffect");
        // ComplexType "CT_RelativeOffsetEffect"
        CT_RelativeOffsetEffect = (ComplexTypeReference)(Namespace + "CT_RelativeOffsetEffect");
        // ComplexType "CT_SoftEdgesEffect"
        CT_SoftEdgesEffect = (ComplexTypeReference)(Namespace + "CT_SoftEdgesEffect");
        // ComplexType "CT_TintEffect"
        CT_TintEffect = (ComplexTypeReference)(Namespace + "CT_TintEffect");
        // ComplexType "CT_TransformEffect"
        CT_TransformEffect = (ComplexTypeReference)(Namespace + "CT_TransformEffect");
        // ComplexType "CT_NoFillProperties"
        CT_NoFillProperties = (ComplexTypeReference)(Namespace + "CT_NoFillProperties");
        // ComplexType "CT_SolidColorFillProperties"
        CT_SolidColorFillProperties = (ComplexTypeReference)(Namespace + "CT_SolidColorFillProperties");
        // ComplexType "CT_LinearShadeProperties"
        CT_LinearShadeProperties = (ComplexTypeReference)(Namespace + "CT_LinearShadeProperties");
        // ComplexType "CT_PathShadeProperties"
        CT_PathShadeProperties = (ComplexTypeReference)(Namespace + "CT_PathShadeProperties");
        // ComplexType "CT_GradientStop"
        CT_GradientStop = (ComplexTypeReference)(Namespace + "CT_GradientStop");
        // ComplexType "CT_GradientStopList"
        CT_GradientStopList = (ComplexTypeReference)(Namespace + "CT_GradientStopList");
        // ComplexType "CT_GradientFillProperties"
        CT_GradientFillProperties = (ComplexTypeReference)(Namespace + "CT_GradientFillProperties");
        // ComplexType "CT_TileInfoProperties"
        CT_TileInfoProperties = (ComplexTypeReference)(Namespace + "CT_TileInfoProperties");
        // ComplexType "CT_StretchInfoProperties"
        CT_StretchInfoProperties = (ComplexTypeReference)(Namespace + "CT_StretchInfoProperties");
        // ComplexType "CT_Blip"
        CT_Blip = (ComplexTypeReference)(Namespace + "CT_Blip");
        // ComplexType "CT_BlipFillProperties"
        CT_BlipFillProperties = (ComplexTypeReference)(Namespace + "CT_BlipFillProperties");
        // ComplexType "CT_PatternFillProperties"
        CT_PatternFillProperties = (ComplexTypeReference)(Namespace + "CT_PatternFillProperties");
        // ComplexType "CT_GroupFillProperties"
        CT_GroupFillProperties = (ComplexTypeReference)(Namespace + "CT_GroupFillProperties");
        // ComplexType "CT_FillProperties"
        CT_FillProperties = (ComplexTypeReference)(Namespace + "CT_FillProperties");
        // ComplexType "CT_FillEffect"
        CT_FillEffect = (ComplexTypeReference)(Namespace + "CT_FillEffect");
        // ComplexType "CT_FillOverlayEffect"
        CT_FillOverlayEffect = (ComplexTypeReference)(Namespace + "CT_FillOverlayEffect");
        // ComplexType "CT_EffectReference"
        CT_EffectReference = (ComplexTypeReference)(Namespace + "CT_EffectReference");
        // ComplexType "CT_EffectContainer"
        CT_EffectContainer = (ComplexTypeReference)(Namespace + "CT_EffectContainer");
        // ComplexType "CT_AlphaModulateEffect"
        CT_AlphaModulateEffect = (ComplexTypeReference)(Namespace + "CT_AlphaModulateEffect");
        // ComplexType "CT_BlendEffect"
        CT_BlendEffect = (ComplexTypeReference)(Namespace + "CT_BlendEffect");
        // ComplexType "CT_EffectList"
        CT_EffectList = (ComplexTypeReference)(Namespace + "CT_EffectList");
        // ComplexType "CT_EffectProperties"
        CT_EffectProperties = (ComplexTypeReference)(Namespace + "CT_EffectProperties");
        // ComplexType "CT_GeomGuide"
        CT_GeomGuide = (ComplexTypeReference)(Namespace + "CT_GeomGuide");
        // ComplexType "CT_GeomGuideList"
        CT_GeomGuideList = (ComplexTypeReference)(Namespace + "CT_GeomGuideList");
        // ComplexType "CT_AdjPoint2D"
        CT_AdjPoint2D = (ComplexTypeReference)(Namespace + "CT_AdjPoint2D");
        // ComplexType "CT_GeomRect"
        CT_GeomRect = (ComplexTypeReference)(Namespace + "CT_GeomRect");
        // ComplexType "CT_XYAdjustHandle"
        CT_XYAdjustHandle = (ComplexTypeReference)(Namespace + "CT_XYAdjustHandle");
        // ComplexType "CT_PolarAdjustHandle"
        CT_PolarAdjustHandle = (ComplexTypeReference)(Namespace + "CT_PolarAdjustHandle");
        // ComplexType "CT_ConnectionSite"
        CT_ConnectionSite = (ComplexTypeReference)(Namespace + "CT_ConnectionSite");
        // ComplexType "CT_AdjustHandleList"
        CT_AdjustHandleList = (ComplexTypeReference)(Namespace + "CT_AdjustHandleList");
        // ComplexType "CT_ConnectionSiteList"
        CT_ConnectionSiteList = (ComplexTypeReference)(Namespace + "CT_ConnectionSiteList");
        // ComplexType "CT_Connection"
        CT_Connection = (ComplexTypeReference)(Namespace + "CT_Connection");
        // ComplexType "CT_Path2DMoveTo"
        CT_Path2DMoveTo = (ComplexTypeReference)(Namespace + "CT_Path2DMoveTo");
        // ComplexType "CT_Path2DLineTo"
        CT_Path2DLineTo = (ComplexTypeReference)(Namespace + "CT_Path2DLineTo");
        // ComplexType "CT_Path2DArcTo"
        CT_Path2DArcTo = (ComplexTypeReference)(Namespace + "CT_Path2DArcTo");
        // ComplexType "CT_Path2DQuadBezierTo"
        CT_Path2DQuadBezierTo = (ComplexTypeReference)(Namespace + "CT_Path2DQuadBezierTo");
        // ComplexType "CT_Path2DCubicBezierTo"
        CT_Path2DCubicBezierTo = (ComplexTypeReference)(Namespace + "CT_Path2DCubicBezierTo");
        // ComplexType "CT_Path2DClose"
        CT_Path2DClose = (ComplexTypeReference)(Namespace + "CT_Path2DClose");
        // ComplexType "CT_Path2D"
        CT_Path2D = (ComplexTypeReference)(Namespace + "CT_Path2D");
        // ComplexType "CT_Path2DList"
        CT_Path2DList = (ComplexTypeReference)(Namespace + "CT_Path2DList");
        // ComplexType "CT_PresetGeometry2D"
        CT_PresetGeometry2D = (ComplexTypeReference)(Namespace + "CT_PresetGeometry2D");
        // ComplexType "CT_PresetTextShape"
        CT_PresetTextShape = (ComplexTypeReference)(Namespace + "CT_PresetTextShape");
        // ComplexType "CT_CustomGeometry2D"
        CT_CustomGeometry2D = (ComplexTypeReference)(Namespace + "CT_CustomGeometry2D");
        // ComplexType "CT_LineEndProperties"
        CT_LineEndProperties = (ComplexTypeReference)(Namespace + "CT_LineEndProperties");
        // ComplexType "CT_LineJoinBevel"
        CT_LineJoinBevel = (ComplexTypeReference)(Namespace + "CT_LineJoinBevel");
        // ComplexType "CT_LineJoinRound"
        CT_LineJoinRound = (ComplexTypeReference)(Namespace + "CT_LineJoinRound");
        // ComplexType "CT_LineJoinMiterProperties"
        CT_LineJoinMiterProperties = (ComplexTypeReference)(Namespace + "CT_LineJoinMiterProperties");
        // ComplexType "CT_PresetLineDashProperties"
        CT_PresetLineDashProperties = (ComplexTypeReference)(Namespace + "CT_PresetLineDashProperties");
        // ComplexType "CT_DashStop"
        CT_DashStop = (ComplexTypeReference)(Namespace + "CT_DashStop");
        // ComplexType "CT_DashStopList"
        CT_DashStopList = (ComplexTypeReference)(Namespace + "CT_DashStopList");
        // ComplexType "CT_LineProperties"
        CT_LineProperties = (ComplexTypeReference)(Namespace + "CT_LineProperties");
        // ComplexType "CT_ShapeProperties"
        CT_ShapeProperties = (ComplexTypeReference)(Namespace + "CT_ShapeProperties");
        // ComplexType "CT_GroupShapeProperties"
        CT_GroupShapeProperties = (ComplexTypeReference)(Namespace + "CT_GroupShapeProperties");
        // ComplexType "CT_StyleMatrixReference"
        CT_StyleMatrixReference = (ComplexTypeReference)(Namespace + "CT_StyleMatrixReference");
        // ComplexType "CT_FontReference"
        CT_FontReference = (ComplexTypeReference)(Namespace + "CT_FontReference");
        // ComplexType "CT_ShapeStyle"
        CT_ShapeStyle = (ComplexTypeReference)(Namespace + "CT_ShapeStyle");
        // ComplexType "CT_DefaultShapeDefinition"
        CT_DefaultShapeDefinition = (ComplexTypeReference)(Namespace + "CT_DefaultShapeDefinition");
        // ComplexType "CT_ObjectStyleDefaults"
        CT_ObjectStyleDefaults = (ComplexTypeReference)(Namespace + "CT_ObjectStyleDefaults");
        // ComplexType "CT_EmptyElement"
        CT_EmptyElement = (ComplexTypeReference)(Namespace + "CT_EmptyElement");
        // ComplexType "CT_ColorMapping"
        CT_ColorMapping = (ComplexTypeReference)(Namespace + "CT_ColorMapping");
        // ComplexType "CT_ColorMappingOverride"
        CT_ColorMappingOverride = (ComplexTypeReference)(Namespace + "CT_ColorMappingOverride");
        // ComplexType "CT_ColorSchemeAndMapping"
        CT_ColorSchemeAndMapping = (ComplexTypeReference)(Namespace + "CT_ColorSchemeAndMapping");
        // ComplexType "CT_ColorSchemeList"
        CT_ColorSchemeList = (ComplexTypeReference)(Namespace + "CT_ColorSchemeList");
        // ComplexType "CT_OfficeStyleSheet"
        CT_OfficeStyleSheet = (ComplexTypeReference)(Namespace + "CT_OfficeStyleSheet");
        // ComplexType "CT_BaseStylesOverride"
        CT_BaseStylesOverride = (ComplexTypeReference)(Namespace + "CT_BaseStylesOverride");
        // ComplexType "CT_ClipboardStyleSheet"
        CT_ClipboardStyleSheet = (ComplexTypeReference)(Namespace + "CT_ClipboardStyleSheet");
        // ComplexType "CT_TableCellProperties"
        CT_TableCellProperties = (ComplexTypeReference)(Namespace + "CT_TableCellProperties");
        // ComplexType "CT_Headers"
        CT_Headers = (ComplexTypeReference)(Namespace + "CT_Headers");
        // ComplexType "CT_TableCol"
        CT_TableCol = (ComplexTypeReference)(Namespace + "CT_TableCol");
        // ComplexType "CT_TableGrid"
        CT_TableGrid = (ComplexTypeReference)(Namespace + "CT_TableGrid");
        // ComplexType "CT_TableCell"
        CT_TableCell = (ComplexTypeReference)(Namespace + "CT_TableCell");
        // ComplexType "CT_TableRow"
        CT_TableRow = (ComplexTypeReference)(Namespace + "CT_TableRow");
        // ComplexType "CT_TableProperties"
        CT_TableProperties = (ComplexTypeReference)(Namespace + "CT_TableProperties");
        // ComplexType "CT_Table"
        CT_Table = (ComplexTypeReference)(Namespace + "CT_Table");
        // ComplexType "CT_Cell3D"
        CT_Cell3D = (ComplexTypeReference)(Namespace + "CT_Cell3D");
        // ComplexType "CT_ThemeableLineStyle"
        CT_ThemeableLineStyle = (ComplexTypeReference)(Namespace + "CT_ThemeableLineStyle");
        // ComplexType "CT_TableStyleTextStyle"
        CT_TableStyleTextStyle = (ComplexTypeReference)(Namespace + "CT_TableStyleTextStyle");
        // ComplexType "CT_TableCellBorderStyle"
        CT_TableCellBorderStyle = (ComplexTypeReference)(Namespace + "CT_TableCellBorderStyle");
        // ComplexType "CT_TableBackgroundStyle"
        CT_TableBackgroundStyle = (ComplexTypeReference)(Namespace + "CT_TableBackgroundStyle");
        // ComplexType "CT_TableStyleCellStyle"
        CT_TableStyleCellStyle = (ComplexTypeReference)(Namespace + "CT_TableStyleCellStyle");
        // ComplexType "CT_TablePartStyle"
        CT_TablePartStyle = (ComplexTypeReference)(Namespace + "CT_TablePartStyle");
        // ComplexType "CT_TableStyle"
        CT_TableStyle = (ComplexTypeReference)(Namespace + "CT_TableStyle");
        // ComplexType "CT_TableStyleList"
        CT_TableStyleList = (ComplexTypeReference)(Namespace + "CT_TableStyleList");
        // ComplexType "CT_TextParagraph"
        CT_TextParagraph = (ComplexTypeReference)(Namespace + "CT_TextParagraph");
        // ComplexType "CT_TextListStyle"
        CT_TextListStyle = (ComplexTypeReference)(Namespace + "CT_TextListStyle");
        // ComplexType "CT_TextNormalAutofit"
        CT_TextNormalAutofit = (ComplexTypeReference)(Namespace + "CT_TextNormalAutofit");
        // ComplexType "CT_TextShapeAutofit"
        CT_TextShapeAutofit = (ComplexTypeReference)(Namespace + "CT_TextShapeAutofit");
        // ComplexType "CT_TextNoAutofit"
        CT_TextNoAutofit = (ComplexTypeReference)(Namespace + "CT_TextNoAutofit");
        // ComplexType "CT_TextBodyProperties"
        CT_TextBodyProperties = (ComplexTypeReference)(Namespace + "CT_TextBodyProperties");
        // ComplexType "CT_TextBody"
        CT_TextBody = (ComplexTypeReference)(Namespace + "CT_TextBody");
        // ComplexType "CT_TextBulletColorFollowText"
        CT_TextBulletColorFollowText = (ComplexTypeReference)(Namespace + "CT_TextBulletColorFollowText");
        // ComplexType "CT_TextBulletSizeFollowText"
        CT_TextBulletSizeFollowText = (ComplexTypeReference)(Namespace + "CT_TextBulletSizeFollowText");
        // ComplexType "CT_TextBulletSizePercent"
        CT_TextBulletSizePercent = (ComplexTypeReference)(Namespace + "CT_TextBulletSizePercent");
        // ComplexType "CT_TextBulletSizePoint"
        CT_TextBulletSizePoint = (ComplexTypeReference)(Namespace + "CT_TextBulletSizePoint");
        // ComplexType "CT_TextBulletTypefaceFollowText"
        CT_TextBulletTypefaceFollowText = (ComplexTypeReference)(Namespace + "CT_TextBulletTypefaceFollowText");
        // ComplexType "CT_TextAutonumberBullet"
        CT_TextAutonumberBullet = (ComplexTypeReference)(Namespace + "CT_TextAutonumberBullet");
        // ComplexType "CT_TextCharBullet"
        CT_TextCharBullet = (ComplexTypeReference)(Namespace + "CT_TextCharBullet");
        // ComplexType "CT_TextBlipBullet"
        CT_TextBlipBullet = (ComplexTypeReference)(Namespace + "CT_TextBlipBullet");
        // ComplexType "CT_TextNoBullet"
        CT_TextNoBullet = (ComplexTypeReference)(Namespace + "CT_TextNoBullet");
        // ComplexType "CT_TextFont"
        CT_TextFont = (ComplexTypeReference)(Namespace + "CT_TextFont");
        // ComplexType "CT_TextUnderlineLineFollowText"
        CT_TextUnderlineLineFollowText = (ComplexTypeReference)(Namespace + "CT_TextUnderlineLineFollowText");
        // ComplexType "CT_TextUnderlineFillFollowText"
        CT_TextUnderlineFillFollowText = (ComplexTypeReference)(Namespace + "CT_TextUnderlineFillFollowText");
        // ComplexType "CT_TextUnderlineFillGroupWrapper"
        CT_TextUnderlineFillGroupWrapper = (ComplexTypeReference)(Namespace + "CT_TextUnderlineFillGroupWrapper");
        // ComplexType "CT_TextCharacterProperties"
        CT_TextCharacterProperties = (ComplexTypeReference)(Namespace + "CT_TextCharacterProperties");
        // ComplexType "CT_Boolean"
        CT_Boolean = (ComplexTypeReference)(Namespace + "CT_Boolean");
        // ComplexType "CT_TextSpacingPercent"
        CT_TextSpacingPercent = (ComplexTypeReference)(Namespace + "CT_TextSpacingPercent");
        // ComplexType "CT_TextSpacingPoint"
        CT_TextSpacingPoint = (ComplexTypeReference)(Namespace + "CT_TextSpacingPoint");
        // ComplexType "CT_TextTabStop"
        CT_TextTabStop = (ComplexTypeReference)(Namespace + "CT_TextTabStop");
        // ComplexType "CT_TextTabStopList"
        CT_TextTabStopList = (ComplexTypeReference)(Namespace + "CT_TextTabStopList");
        // ComplexType "CT_TextLineBreak"
        CT_TextLineBreak = (ComplexTypeReference)(Namespace + "CT_TextLineBreak");
        // ComplexType "CT_TextSpacing"
        CT_TextSpacing = (ComplexTypeReference)(Namespace + "CT_TextSpacing");
        // ComplexType "CT_TextParagraphProperties"
        CT_TextParagraphProperties = (ComplexTypeReference)(Namespace + "CT_TextParagraphProperties");
        // ComplexType "CT_TextField"
        CT_TextField = (ComplexTypeReference)(Namespace + "CT_TextField");
        // ComplexType "CT_RegularTextRun"
        CT_RegularTextRun = (ComplexTypeReference)(Namespace + "CT_RegularTextRun");
    }

    /// <summary>
    /// Private, so callers reach the namespace only through the names built from it. As a static
    /// readonly field with no initializer, it gets its value only in the static constructor, from a
    /// string literal; that assignment compiles only because XNamespace accepts a string through an
    /// implicit conversion.
    /// </summary>
    private static readonly XNamespace Namespace;

    /// <summary>
    /// Each public field is static readonly with no initializer, so its value comes only from the
    /// matching line in the static constructor and cannot be changed afterwards. Adding a name
    /// needs both a declaration here and an assignment there; a field declared but not assigned
    /// keeps its default value. The declarations follow the same order as the assignments, which
    /// makes the two lists easy to compare.
    /// </summary>
    public static readonly XName @char;
    public static readonly XName @ref;
    /// <summary>
    /// Declared as AElement, but the value is the local name "a", as set in the static constructor.
    /// </summary>
    public static readonly XName AElement;
    public static readonly XName accent1;
    public static readonly XName accent2;
    public static readonly XName accent3;
    public static readonly XName accent4;
    public static readonly XName accent5;
    public static readonly XName accent6;
    public static readonly XName action;
    public static readonly XName ahLst;
    public static readonly XName ahPolar;
    public static readonly XName ahXY;
    public static readonly XName algn;
    public static readonly XName alpha;
    public static readonly XName alphaBiLevel;
    public static readonly XName alphaCeiling;
    public static readonly XName alphaFloor;
    public static readonly XName alphaInv;
    public static readonly XName alphaMod;
    public static readonly XName alphaModFix;
    public static readonly XName alphaOff;
    public static readonly XName alphaOutset;
    public static readonly XName alphaRepl;
    public static readonly XName altLang;
    public static readonly XName amt;
    public static readonly XName anchor;
    public static readonly XName anchorCtr;
    public static readonly XName ang;
    public static readonly XName animBg;
    public static readonly XName arcTo;
    public static readonly XName audioCd;
    public static readonly XName audioFile;
    public static readonly XName avLst;
    /// <summary>
    /// Bold's value carries the local name "b"; the identifier says nothing the literal does not.
    /// </summary>
    public static readonly XName Bold;
    public static readonly XName bIns;
    public static readonly XName backdrop;
    public static readonly XName band1H;
    public static readonly XName band1V;
    public static readonly XName band2H;
    public static readonly XName band2V;
    public static readonly XName bandCol;
    public static readonly XName bandRow;
    public static readonly XName baseline;
    public static readonly XName bevel;
    public static readonly XName bevelB;
    public static readonly XName bevelT;
    public static readonly XName bg1;
    public static readonly XName bg2;
    public static readonly XName bgClr;
    public static readonly XName bgFillStyleLst;
    public static readonly XName biLevel;
    public static readonly XName bld;
    public static readonly XName bldChart;
    public static readonly XName bldDgm;
    public static readonly XName bldStep;
    public static readonly XName blend;
    public static readonly XName blip;
    public static readonly XName blipFill;
    public static readonly XName blue;
    public static readonly XName blueMod;
    public static readonly XName blueOff;
    public static readonly XName blur;
    public static readonly XName blurRad;
    public static readonly XName bmk;
    public static readonly XName bodyPr;
    public static readonly XName bottom;
    public static readonly XName br;
    public static readonly XName bright;
    public static readonly XName buAutoNum;
    public static readonly XName buBlip;
    public static readonly XName buChar;
    public static readonly XName buClr;
    public static readonly XName buClrTx;
    public static readonly XName buFont;
    public static readonly XName buFontTx;
    public static readonly XName buNone;
    public static readonly XName buSzPct;
    public static readonly XName buSzPts;
    public static readonly XName buSzTx;
    public static readonly XName bwMode;
    /// <summary>
    /// The six cNv fields are declared in the same ordinal order used for their assignments.
    /// </summary>
    public static readonly XName cNvCxnSpPr;
    public static readonly XName cNvGraphicFramePr;
    public static readonly XName cNvGrpSpPr;
    public static readonly XName cNvPicPr;
    public static readonly XName cNvPr;
    public static readonly XName cNvSpPr;
    public static readonly XName camera;
    public static readonly XName cap;
    public static readonly XName categoryIdx;
    public static readonly XName cell3D;
    public static readonly XName chExt;
    public static readonly XName chOff;
    public static readonly XName charset;
    public static readonly XName chart;
    public static readonly XName close;
    public static readonly XName clrChange;
    public static readonly XName clrFrom;
    public static readonly XName clrMap;
    public static readonly XName clrRepl;
    public static readonly XName clrScheme;
    public static readonly XName clrTo;
    public static readonly XName cmpd;
    public static readonly XName comp;
    public static readonly XName compatLnSpc;
    public static readonly XName cont;
    public static readonly XName contentType;
    public static readonly XName contourClr;
    public static readonly XName contourW;
    public static readonly XName contrast;
    public static readonly XName cpLocks;
    public static readonly XName cs;
    public static readonly XName cstate;
    public static readonly XName cubicBezTo;
    public static readonly XName custClr;
    public static readonly XName custClrLst;
    public static readonly XName custDash;
    public static readonly XName custGeom;
    public static readonly XName cx;
    public static readonly XName cxn;
    public static readonly XName cxnLst;
    public static readonly XName cxnSp;
    public static readonly XName cxnSpLocks;
    public static readonly XName cy;
    /// <summary>
    /// Dimension's value uses the local name "d".
    /// </summary>
    public static readonly XName Dimension;
    public static readonly XName def;
    public static readonly XName defPPr;
    public static readonly XName defRPr;
    public static readonly XName defTabSz;
    public static readonly XName descr;
    public static readonly XName dgm;
    public static readonly XName dir;
    public static readonly XName dirty;
    public static readonly XName dist;
    public static readonly XName dk1;
    public static readonly XName dk2;
    public static readonly XName dpi;
    public static readonly XName ds;
    public static readonly XName duotone;
    public static readonly XName dx;
    public static readonly XName dy;
    public static readonly XName dz;
    public static readonly XName ea;
    public static readonly XName eaLnBrk;
    public static readonly XName effect;
    public static readonly XName effectDag;
    public static readonly XName effectLst;
    public static readonly XName effectRef;
    public static readonly XName effectStyle;
    public static readonly XName effectStyleLst;
    public static readonly XName end;
    public static readonly XName endA;
    public static readonly XName endCxn;
    public static readonly XName endParaRPr;
    public static readonly XName endPos;
    public static readonly XName endSnd;
    public static readonly XName err;
    public static readonly XName ext;
    public static readonly XName extLst;
    public static readonly XName extraClrScheme;
    public static readonly XName extraClrSchemeLst;
    public static readonly XName extrusionClr;
    public static readonly XName extrusionH;
    public static readonly XName extrusionOk;
    public static readonly XName fadeDir;
    public static readonly XName fgClr;
    public static readonly XName fill;
    public static readonly XName fillOverlay;
    public static readonly XName fillRect;
    public static readonly XName fillRef;
    public static readonly XName fillStyleLst;
    public static readonly XName fillToRect;
    public static readonly XName firstCol;
    public static readonly XName firstRow;
    public static readonly XName flatTx;
    public static readonly XName fld;
    public static readonly XName flip;
    public static readonly XName flipH;
    public static readonly XName flipV;
    public static readonly XName fmla;
    public static readonly XName fmtScheme;
    public static readonly XName folHlink;
    public static readonly XName font;
    public static readonly XName fontAlgn;
    public static readonly XName fontRef;
    public static readonly XName fontScale;
    public static readonly XName fontScheme;
    public static readonly XName forceAA;
    public static readonly XName fov;
    public static readonly XName fromWordArt;
    /// <summary>
    /// GroupElement's value uses the local name "g".
    /// </summary>
    public static readonly XName GroupElement;
    public static readonly XName gamma;
    public static readonly XName gd;
    public static readonly XName gdLst;
    public static readonly XName gdRefAng;
    public static readonly XName gdRefR;
    public static readonly XName gdRefX;
    public static readonly XName gdRefY;
    public static readonly XName glow;
    public static readonly XName gradFill;
    public static readonly XName graphic;
    public static readonly XName graphicData;
    public static readonly XName graphicFrame;
    public static readonly XName graphicFrameLocks;
    public static readonly XName gray;
    public static readonly XName grayscl;
    public static readonly XName green;
    public static readonly XName greenMod;
    public static readonly XName greenOff;
    public static readonly XName gridCol;
    public static readonly XName gridSpan;
    public static readonly XName grow;
    public static readonly XName grpFill;
    public static readonly XName grpSp;
    public static readonly XName grpSpLocks;
    public static readonly XName grpSpPr;
    public static readonly XName gs;
    public static readonly XName gsLst;
    /// <summary>
    /// Height's value uses the local name "h".
    /// </summary>
    public static readonly XName Height;
    public static readonly XName hMerge;
    public static readonly XName hR;
    public static readonly XName hangingPunct;
    public static readonly XName headEnd;
    /// <summary>
    /// header and headers are both declared; the trailing "s" is the only difference between the
    /// two literals.
    /// </summary>
    public static readonly XName header;
    public static readonly XName headers;
    public static readonly XName hidden;
    public static readonly XName highlight;
    public static readonly XName highlightClick;
    public static readonly XName history;
    public static readonly XName hlink;
    public static readonly XName hlinkClick;
    public static readonly XName hlinkHover;
    public static readonly XName hlinkMouseOver;
    public static readonly XName horzOverflow;
    public static readonly XName hsl;
    public static readonly XName hslClr;
    public static readonly XName hue;
    public static readonly XName hueMod;
    public static readonly XName hueOff;
    /// <summary>
    /// Italic's value uses the local name "i".
    /// </summary>
    public static readonly XName Italic;
    public static readonly XName id;
    public static readonly XName idx;
    public static readonly XName indent;
    public static readonly XName innerShdw;
    public static readonly XName insideH;
    public static readonly XName insideV;
    public static readonly XName inv;
    public static readonly XName invGamma;
    public static readonly XName invalidUrl;
    public static readonly XName isComment;
    public static readonly XName kern;
    public static readonly XName kumimoji;
    public static readonly XName kx;
    public static readonly XName ky;
    /// <summary>
    /// Line's value uses the local name "l", separate from the lin and ln fields.
    /// </summary>
    public static readonly XName Line;
    public static readonly XName lIns;
    public static readonly XName lang;
    public static readonly XName lastClr;
    public static readonly XName lastCol;
    public static readonly XName lastRow;
    public static readonly XName lat;
    public static readonly XName latin;
    public static readonly XName latinLnBrk;
    public static readonly XName left;
    public static readonly XName len;
    public static readonly XName lightRig;
    public static readonly XName lim;
    public static readonly XName lin;
    public static readonly XName ln;
    public static readonly XName lnB;
    public static readonly XName lnBlToTr;
    public static readonly XName lnDef;
    public static readonly XName lnL;
    public static readonly XName lnR;
    public static readonly XName lnRef;
    public static readonly XName lnSpc;
    public static readonly XName lnSpcReduction;
    public static readonly XName lnStyleLst;
    public static readonly XName lnT;
    public static readonly XName lnTlToBr;
    public static readonly XName lnTo;
    public static readonly XName lon;
    public static readonly XName lstStyle;
    public static readonly XName lt1;
    public static readonly XName lt2;
    public static readonly XName lum;
    public static readonly XName lumMod;
    public static readonly XName lumOff;
    public static readonly XName lvl;
    /// <summary>
    /// Nine lvl fields are declared one by one; no array or indexer maps a level number to a field.
    /// </summary>
    public static readonly XName lvl1pPr;
    public static readonly XName lvl2pPr;
    public static readonly XName lvl3pPr;
    public static readonly XName lvl4pPr;
    public static readonly XName lvl5pPr;
    public static readonly XName lvl6pPr;
    public static readonly XName lvl7pPr;
    public static readonly XName lvl8pPr;
    public static readonly XName lvl9pPr;
    public static readonly XName majorFont;
    public static readonly XName marB;
    public static readonly XName marL;
    public static readonly XName marR;
    public static readonly XName marT;
    public static readonly XName masterClrMapping;
    public static readonly XName maxAng;
    public static readonly XName maxR;
    public static readonly XName maxX;
    public static readonly XName maxY;
    public static readonly XName minAng;
    public static readonly XName minR;
    public static readonly XName minX;
    public static readonly XName minY;
    public static readonly XName minorFont;
    public static readonly XName miter;
    public static readonly XName moveTo;
    /// <summary>
    /// Number's value uses the local name "n".
    /// </summary>
    public static readonly XName Number;
    public static readonly XName name;
    public static readonly XName neCell;
    public static readonly XName noAdjustHandles;
    public static readonly XName noAutofit;
    public static readonly XName noChangeArrowheads;
    public static readonly XName noChangeAspect;
    public static readonly XName noChangeShapeType;
    public static readonly XName noCrop;
    public static readonly XName noDrilldown;
    public static readonly XName noEditPoints;
    public static readonly XName noFill;
    public static readonly XName noGrp;
    public static readonly XName noMove;
    public static readonly XName noProof;
    public static readonly XName noResize;
    public static readonly XName noRot;
    public static readonly XName noSelect;
    public static readonly XName noTextEdit;
    public static readonly XName noUngrp;
    public static readonly XName norm;
    public static readonly XName normAutofit;
    public static readonly XName normalizeH;
    public static readonly XName numCol;
    public static readonly XName nvCxnSpPr;
    public static readonly XName nvGraphicFramePr;
    public static readonly XName nvGrpSpPr;
    public static readonly XName nvPicPr;
    public static readonly XName nvSpPr;
    public static readonly XName nwCell;
    public static readonly XName objectDefaults;
    public static readonly XName off;
    public static readonly XName outerShdw;
    public static readonly XName overrideClrMapping;
    /// <summary>
    /// Paragraph's value uses the local name "p", separate from pPr.
    /// </summary>
    public static readonly XName Paragraph;
    public static readonly XName pPr;
    public static readonly XName panose;
    public static readonly XName path;
    public static readonly XName pathLst;
    public static readonly XName pattFill;
    public static readonly XName pic;
    public static readonly XName picLocks;
    public static readonly XName pitchFamily;
    public static readonly XName pos;
    public static readonly XName preferRelativeResize;
    public static readonly XName prst;
    public static readonly XName prstClr;
    public static readonly XName prstDash;
    public static readonly XName prstGeom;
    public static readonly XName prstMaterial;
    public static readonly XName prstShdw;
    public static readonly XName prstTxWarp;
    public static readonly XName pt;
    public static readonly XName quadBezTo;
    public static readonly XName quickTimeFile;
    /// <summary>
    /// RunElement's value uses the local name "r", separate from rPr.
    /// </summary>
    public static readonly XName RunElement;
    public static readonly XName rIns;
    public static readonly XName rPr;
    public static readonly XName rad;
    public static readonly XName rect;
    public static readonly XName red;
    public static readonly XName redMod;
    public static readonly XName redOff;
    public static readonly XName reflection;
    public static readonly XName relOff;
    public static readonly XName rev;
    public static readonly XName rig;
    public static readonly XName right;
    public static readonly XName rot;
    public static readonly XName rotWithShape;
    public static readonly XName round;
    public static readonly XName rowSpan;
    public static readonly XName rtl;
    public static readonly XName rtlCol;
    public static readonly XName sat;
    public static readonly XName satMod;
    public static readonly XName satOff;
    public static readonly XName scaled;
    public static readonly XName scene3d;
    public static readonly XName schemeClr;
    public static readonly XName scrgbClr;
    public static readonly XName script;
    public static readonly XName seCell;
    public static readonly XName seriesIdx;
    public static readonly XName shade;
    public static readonly XName smtClean;
    public static readonly XName smtId;
    public static readonly XName snd;
    public static readonly XName softEdge;
    public static readonly XName solidFill;
    public static readonly XName sp;
    public static readonly XName sp3d;
    public static readonly XName spAutoFit;
    public static readonly XName spDef;
    public static readonly XName spLocks;
    public static readonly XName spPr;
    public static readonly XName spc;
    public static readonly XName spcAft;
    public static readonly XName spcBef;
    public static readonly XName spcCol;
    public static readonly XName spcFirstLastPara;
    public static readonly XName spcPct;
    public static readonly XName spcPts;
    public static readonly XName srcRect;
    public static readonly XName srgbClr;
    public static readonly XName st;
    public static readonly XName stA;
    public static readonly XName stAng;
    public static readonly XName stCxn;
    public static readonly XName stPos;
    public static readonly XName startAt;
    public static readonly XName stretch;
    public static readonly XName strike;
    public static readonly XName stroke;
    public static readonly XName style;
    public static readonly XName styleId;
    public static readonly XName styleName;
    public static readonly XName swAng;
    public static readonly XName swCell;
    public static readonly XName sx;
    public static readonly XName sy;
    public static readonly XName sym;
    public static readonly XName sysClr;
    public static readonly XName sz;
    /// <summary>
    /// Text's value uses the local name "t".
    /// </summary>
    public static readonly XName Text;
    public static readonly XName tIns;
    public static readonly XName tab;
    public static readonly XName tabLst;
    public static readonly XName tableStyle;
    public static readonly XName tableStyleId;
    public static readonly XName tailEnd;
    public static readonly XName tbl;
    public static readonly XName tblBg;
    public static readonly XName tblGrid;
    public static readonly XName tblPr;
    public static readonly XName tblStyle;
    public static readonly XName tblStyleLst;
    public static readonly XName tc;
    public static readonly XName tcBdr;
    public static readonly XName tcPr;
    public static readonly XName tcStyle;
    public static readonly XName tcTxStyle;
    public static readonly XName tgtFrame;
    public static readonly XName theme;
    public static readonly XName themeElements;
    public static readonly XName themeManager;
    public static readonly XName themeOverride;
    public static readonly XName thresh;
    public static readonly XName tile;
    public static readonly XName tileRect;
    public static readonly XName time;
    public static readonly XName tint;
    public static readonly XName title;
    public static readonly XName tl2br;
    public static readonly XName tooltip;
    public static readonly XName top;
    public static readonly XName tr;
    public static readonly XName tr2bl;
    public static readonly XName track;
    public static readonly XName tx;
    public static readonly XName tx1;
    public static readonly XName tx2;
    public static readonly XName txBody;
    public static readonly XName txBox;
    public static readonly XName txDef;
    public static readonly XName txSp;
    public static readonly XName ty;
    public static readonly XName type;
    public static readonly XName typeface;
    /// <summary>
    /// Underline's value uses the local name "u".
    /// </summary>
    public static readonly XName Underline;
    public static readonly XName uFill;
    public static readonly XName uFillTx;
    public static readonly XName uLn;
    public static readonly XName uLnTx;
    public static readonly XName up;
    public static readonly XName upright;
    public static readonly XName uri;
    public static readonly XName useA;
    public static readonly XName useSpRect;
    public static readonly XName vMerge;
    public static readonly XName val;
    public static readonly XName vert;
    public static readonly XName vertOverflow;
    public static readonly XName videoFile;
    /// <summary>
    /// Width's value uses the local name "w".
    /// </summary>
    public static readonly XName Width;
    public static readonly XName wR;
    public static readonly XName wavAudioFile;
    public static readonly XName wholeTbl;
    public static readonly XName wrap;
    /// <summary>
    /// XCoordinate's value uses the local name "x".
    /// </summary>
    public static readonly XName XCoordinate;
    public static readonly XName xfrm;
    /// <summary>
    /// YCoordinate's value uses the local name "y".
    /// </summary>
    public static readonly XName YCoordinate;
    /// <summary>
    /// ZOrder's value uses the local name "z".
    /// </summary>
    public static readonly XName ZOrder;
    public static readonly XName zoom;
    /// <summary>
    /// From here on, fields are typed ComplexTypeReference instead of XName. Each value is
    /// Namespace plus a literal beginning with "CT_", explicitly cast to ComplexTypeReference. In
    /// every one of these fields the identifier equals the literal, unlike several XName fields
    /// above. They are declared in the same order as they are assigned.
    /// </summary>
    public static readonly ComplexTypeReference CT_AudioFile;
    public static readonly ComplexTypeReference CT_VideoFile;
    public static readonly ComplexTypeReference CT_QuickTimeFile;
    public static readonly ComplexTypeReference CT_AudioCDTime;
    public static readonly ComplexTypeReference CT_AudioCD;
    /// <summary>
    /// CT_ColorScheme, CT_CustomColor and CT_CustomColorList are separate references;
    /// CT_ColorSchemeList and CT_ColorSchemeAndMapping further down are two more that share the
    /// CT_ColorScheme prefix.
    /// </summary>
    public static readonly ComplexTypeReference CT_ColorScheme;
    public static readonly ComplexTypeReference CT_CustomColor;
    public static readonly ComplexTypeReference CT_SupplementalFont;
    public static readonly ComplexTypeReference CT_CustomColorList;
    public static readonly ComplexTypeReference CT_FontCollection;
    public static readonly ComplexTypeReference CT_EffectStyleItem;
    public static readonly ComplexTypeReference CT_FontScheme;
    /// <summary>
    /// The four style-list references CT_FillStyleList, CT_LineStyleList, CT_EffectStyleList and
    /// CT_BackgroundFillStyleList differ only in their middle word.
    /// </summary>
    public static readonly ComplexTypeReference CT_FillStyleList;
    public static readonly ComplexTypeReference CT_LineStyleList;
    public static readonly ComplexTypeReference CT_EffectStyleList;
    public static readonly ComplexTypeReference CT_BackgroundFillStyleList;
    public static readonly ComplexTypeReference CT_StyleMatrix;
    public static readonly ComplexTypeReference CT_BaseStyles;
    public static readonly ComplexTypeReference CT_OfficeArtExtension;
    /// <summary>
    /// CT_Angle and CT_PositiveFixedAngle are separate references.
    /// </summary>
    public static readonly ComplexTypeReference CT_Angle;
    public static readonly ComplexTypeReference CT_PositiveFixedAngle;
    /// <summary>
    /// Four percentage references differ only by the Positive and Fixed words: CT_Percentage,
    /// CT_PositivePercentage, CT_FixedPercentage and CT_PositiveFixedPercentage. Matching by
    /// substring would pick up several of them.
    /// </summary>
    public static readonly ComplexTypeReference CT_Percentage;
    public static readonly ComplexTypeReference CT_PositivePercentage;
    public static readonly ComplexTypeReference CT_FixedPercentage;
    public static readonly ComplexTypeReference CT_PositiveFixedPercentage;
    public static readonly ComplexTypeReference CT_Ratio;
    public static readonly ComplexTypeReference CT_Point2D;
    public static readonly ComplexTypeReference CT_PositiveSize2D;
    /// <summary>
    /// Five references end in "Transform": Complement, Inverse, Grayscale, Gamma and InverseGamma.
    /// CT_InverseTransform and CT_InverseGammaTransform share the "Inverse" prefix.
    /// </summary>
    public static readonly ComplexTypeReference CT_ComplementTransform;
    public static readonly ComplexTypeReference CT_InverseTransform;
    public static readonly ComplexTypeReference CT_GrayscaleTransform;
    public static readonly ComplexTypeReference CT_GammaTransform;
    public static readonly ComplexTypeReference CT_InverseGammaTransform;
    /// <summary>
    /// CT_ScRgbColor and CT_SRgbColor differ by one letter, matching the scrgbClr/srgbClr pair
    /// among the XName fields.
    /// </summary>
    public static readonly ComplexTypeReference CT_ScRgbColor;
    public static readonly ComplexTypeReference CT_SRgbColor;
    public static readonly ComplexTypeReference CT_HslColor;
    public static readonly ComplexTypeReference CT_SystemColor;
    public static readonly ComplexTypeReference CT_SchemeColor;
    public static readonly ComplexTypeReference CT_PresetColor;
    /// <summary>
    /// CT_OfficeArtExtensionList is declared apart from CT_OfficeArtExtension because the order
    /// follows the assignments, not the names.
    /// </summary>
    public static readonly ComplexTypeReference CT_OfficeArtExtensionList;
    public static readonly ComplexTypeReference CT_Scale2D;
    /// <summary>
    /// CT_Transform2D and CT_GroupTransform2D are separate references; CT_TransformEffect further
    /// down is a third.
    /// </summary>
    public static readonly ComplexTypeReference CT_Transform2D;
    public static readonly ComplexTypeReference CT_GroupTransform2D;
    public static readonly ComplexTypeReference CT_Point3D;
    public static readonly ComplexTypeReference CT_Vector3D;
    public static readonly ComplexTypeReference CT_SphereCoords;
    public static readonly ComplexTypeReference CT_RelativeRect;
    public static readonly ComplexTypeReference CT_Color;
    public static readonly ComplexTypeReference CT_ColorMRU;
    public static readonly ComplexTypeReference CT_EmbeddedWAVAudioFile;
    public static readonly ComplexTypeReference CT_Hyperlink;
    /// <summary>
    /// Six references end in "Locking": Connector, Shape, Picture, Group, GraphicalObjectFrame and
    /// ContentPart.
    /// </summary>
    public static readonly ComplexTypeReference CT_ConnectorLocking;
    public static readonly ComplexTypeReference CT_ShapeLocking;
    public static readonly ComplexTypeReference CT_PictureLocking;
    public static readonly ComplexTypeReference CT_GroupLocking;
    public static readonly ComplexTypeReference CT_GraphicalObjectFrameLocking;
    public static readonly ComplexTypeReference CT_ContentPartLocking;
    /// <summary>
    /// Seven CT_NonVisual references follow. Some end in "Props" and others in "Properties", and
    /// the exact spelling is part of each literal.
    /// </summary>
    public static readonly ComplexTypeReference CT_NonVisualDrawingProps;
    public static readonly ComplexTypeReference CT_NonVisualDrawingShapeProps;
    public static readonly ComplexTypeReference CT_NonVisualConnectorProperties;
    public static readonly ComplexTypeReference CT_NonVisualPictureProperties;
    public static readonly ComplexTypeReference CT_NonVisualGroupDrawingShapeProps;
    public static readonly ComplexTypeReference CT_NonVisualGraphicFrameProperties;
    public static readonly ComplexTypeReference CT_NonVisualContentPartProperties;
    public static readonly ComplexTypeReference CT_GraphicalObjectData;
    public static readonly ComplexTypeReference CT_GraphicalObject;
    /// <summary>
    /// Six CT_Animation references cover Dgm, Chart and ElementChoice entries plus three
    /// BuildProperties entries.
    /// </summary>
    public static readonly ComplexTypeReference CT_AnimationDgmElement;
    public static readonly ComplexTypeReference CT_AnimationChartElement;
    public static readonly ComplexTypeReference CT_AnimationElementChoice;
    public static readonly ComplexTypeReference CT_AnimationDgmBuildProperties;
    public static readonly ComplexTypeReference CT_AnimationChartBuildProperties;
    public static readonly ComplexTypeReference CT_AnimationGraphicalObjectBuildProperties;
    public static readonly ComplexTypeReference CT_BackgroundFormatting;
    public static readonly ComplexTypeReference CT_WholeE2oFormatting;
    /// <summary>
    /// Twelve references start with CT_Gvml. Most come in pairs of a NonVisual reference and its
    /// plain counterpart, such as CT_GvmlShapeNonVisual and CT_GvmlShape.
    /// </summary>
    public static readonly ComplexTypeReference CT_GvmlUseShapeRectangle;
    public static readonly ComplexTypeReference CT_GvmlTextShape;
    public static readonly ComplexTypeReference CT_GvmlShapeNonVisual;
    public static readonly ComplexTypeReference CT_GvmlShape;
    public static readonly ComplexTypeReference CT_GvmlConnectorNonVisual;
    public static readonly ComplexTypeReference CT_GvmlConnector;
    public static readonly ComplexTypeReference CT_GvmlPictureNonVisual;
    public static readonly ComplexTypeReference CT_GvmlPicture;
    public static readonly ComplexTypeReference CT_GvmlGraphicFrameNonVisual;
    public static readonly ComplexTypeReference CT_GvmlGraphicalObjectFrame;
    public static readonly ComplexTypeReference CT_GvmlGroupShapeNonVisual;
    public static readonly ComplexTypeReference CT_GvmlGroupShape;
    /// <summary>
    /// CT_Camera, CT_LightRig, CT_Scene3D, CT_Backdrop, CT_Bevel, CT_Shape3D and CT_FlatText are
    /// separate references; CT_Cell3D appears further down with the table references.
    /// </summary>
    public static readonly ComplexTypeReference CT_Camera;
    public static readonly ComplexTypeReference CT_LightRig;
    public static readonly ComplexTypeReference CT_Scene3D;
    public static readonly ComplexTypeReference CT_Backdrop;
    public static readonly ComplexTypeReference CT_Bevel;
    public static readonly ComplexTypeReference CT_Shape3D;
    public static readonly ComplexTypeReference CT_FlatText;
    /// <summary>
    /// Twenty-four references from CT_AlphaBiLevelEffect to CT_TransformEffect end in "Effect";
    /// CT_FillEffect, CT_FillOverlayEffect, CT_AlphaModulateEffect and CT_BlendEffect further down
    /// end the same way.
    /// </summary>
    public static readonly ComplexTypeReference CT_AlphaBiLevelEffect;
    public static readonly ComplexTypeReference CT_AlphaCeilingEffect;
    public static readonly ComplexTypeReference CT_AlphaFloorEffect;
    public static readonly ComplexTypeReference CT_AlphaInverseEffect;
    /// <summary>
    /// CT_AlphaModulateFixedEffect here and CT_AlphaModulateEffect further down are two distinct
    /// references; the word "Fixed" is the only difference.
    /// </summary>
    public static readonly ComplexTypeReference CT_AlphaModulateFixedEffect;
    public static readonly ComplexTypeReference CT_AlphaOutsetEffect;
    public static readonly ComplexTypeReference CT_AlphaReplaceEffect;
    public static readonly ComplexTypeReference CT_BiLevelEffect;
    public static readonly ComplexTypeReference CT_BlurEffect;
    public static readonly ComplexTypeReference CT_ColorChangeEffect;
    public static readonly ComplexTypeReference CT_ColorReplaceEffect;
    public static readonly ComplexTypeReference CT_DuotoneEffect;
    public static readonly ComplexTypeReference CT_GlowEffect;
    public static readonly ComplexTypeReference CT_GrayscaleEffect;
    public static readonly ComplexTypeReference CT_HSLEffect;
    public static readonly ComplexTypeReference CT_InnerShadowEffect;
    public static readonly ComplexTypeReference CT_LuminanceEffect;
    public static readonly ComplexTypeReference CT_OuterShadowEffect;
    public static readonly ComplexTypeReference CT_PresetShadowEffect;
    public static readonly ComplexTypeReference CT_ReflectionEffect;
    public static readonly ComplexTypeReference CT_RelativeOffsetEffect;
    public static readonly ComplexTypeReference CT_SoftEdgesEffect;
    public static readonly ComplexTypeReference CT_TintEffect;
    public static readonly ComplexTypeReference CT_TransformEffect;
    /// <summary>
    /// The fill references run from CT_NoFillProperties to CT_FillProperties; CT_GradientStop and
    /// CT_GradientStopList sit among them.
    /// </summary>
    public static readonly ComplexTypeReference CT_NoFillProperties;
    public static readonly ComplexTypeReference CT_SolidColorFillProperties;
    public static readonly ComplexTypeReference CT_LinearShadeProperties;
    public static readonly ComplexTypeReference CT_PathShadeProperties;
    public static readonly ComplexTypeReference CT_GradientStop;
    public static readonly ComplexTypeReference CT_GradientStopList;
    public static readonly ComplexTypeReference CT_GradientFillProperties;
    public static readonly ComplexTypeReference CT_TileInfoProperties;
    public static readonly ComplexTypeReference CT_StretchInfoProperties;
    public static readonly ComplexTypeReference CT_Blip;
    public static readonly ComplexTypeReference CT_BlipFillProperties;
    public static readonly ComplexTypeReference CT_PatternFillProperties;
    public static readonly ComplexTypeReference CT_GroupFillProperties;
    public static readonly ComplexTypeReference CT_FillProperties;
    public static readonly ComplexTypeReference CT_FillEffect;
    public static readonly ComplexTypeReference CT_FillOverlayEffect;
    /// <summary>
    /// CT_EffectReference, CT_EffectContainer, CT_EffectList and CT_EffectProperties share the
    /// CT_Effect prefix.
    /// </summary>
    public static readonly ComplexTypeReference CT_EffectReference;
    public static readonly ComplexTypeReference CT_EffectContainer;
    public static readonly ComplexTypeReference CT_AlphaModulateEffect;
    public static readonly ComplexTypeReference CT_BlendEffect;
    public static readonly ComplexTypeReference CT_EffectList;
    public static readonly ComplexTypeReference CT_EffectProperties;
    /// <summary>
    /// CT_GeomGuide and CT_GeomGuideList are separate, and CT_AdjPoint2D through CT_Connection
    /// follow, each its own reference.
    /// </summary>
    public static readonly ComplexTypeReference CT_GeomGuide;
    public static readonly ComplexTypeReference CT_GeomGuideList;
    public static readonly ComplexTypeReference CT_AdjPoint2D;
    public static readonly ComplexTypeReference CT_GeomRect;
    public static readonly ComplexTypeReference CT_XYAdjustHandle;
    public static readonly ComplexTypeReference CT_PolarAdjustHandle;
    public static readonly ComplexTypeReference CT_ConnectionSite;
    public static readonly ComplexTypeReference CT_AdjustHandleList;
    public static readonly ComplexTypeReference CT_ConnectionSiteList;
    public static readonly ComplexTypeReference CT_Connection;
    /// <summary>
    /// Six CT_Path2D step references (MoveTo, LineTo, ArcTo, QuadBezierTo, CubicBezierTo, Close)
    /// come before CT_Path2D and CT_Path2DList. All eight share the CT_Path2D prefix.
    /// </summary>
    public static readonly ComplexTypeReference CT_Path2DMoveTo;
    public static readonly ComplexTypeReference CT_Path2DLineTo;
    public static readonly ComplexTypeReference CT_Path2DArcTo;
    public static readonly ComplexTypeReference CT_Path2DQuadBezierTo;
    public static readonly ComplexTypeReference CT_Path2DCubicBezierTo;
    public static readonly ComplexTypeReference CT_Path2DClose;
    public static readonly ComplexTypeReference CT_Path2D;
    public static readonly ComplexTypeReference CT_Path2DList;
    /// <summary>
    /// CT_PresetGeometry2D, CT_PresetTextShape and CT_CustomGeometry2D are separate references.
    /// </summary>
    public static readonly ComplexTypeReference CT_PresetGeometry2D;
    public static readonly ComplexTypeReference CT_PresetTextShape;
    public static readonly ComplexTypeReference CT_CustomGeometry2D;
    /// <summary>
    /// Line references run from CT_LineEndProperties to CT_LineProperties. The three join
    /// references are spelled differently: CT_LineJoinBevel, CT_LineJoinRound and
    /// CT_LineJoinMiterProperties.
    /// </summary>
    public static readonly ComplexTypeReference CT_LineEndProperties;
    public static readonly ComplexTypeReference CT_LineJoinBevel;
    public static readonly ComplexTypeReference CT_LineJoinRound;
    public static readonly ComplexTypeReference CT_LineJoinMiterProperties;
    public static readonly ComplexTypeReference CT_PresetLineDashProperties;
    /// <summary>
    /// CT_DashStop and CT_DashStopList are separate; the first is a prefix of the second.
    /// </summary>
    public static readonly ComplexTypeReference CT_DashStop;
    public static readonly ComplexTypeReference CT_DashStopList;
    public static readonly ComplexTypeReference CT_LineProperties;
    /// <summary>
    /// CT_ShapeProperties and CT_GroupShapeProperties differ only by "Group".
    /// </summary>
    public static readonly ComplexTypeReference CT_ShapeProperties;
    public static readonly ComplexTypeReference CT_GroupShapeProperties;
    public static readonly ComplexTypeReference CT_StyleMatrixReference;
    public static readonly ComplexTypeReference CT_FontReference;
    public static readonly ComplexTypeReference CT_ShapeStyle;
    public static readonly ComplexTypeReference CT_DefaultShapeDefinition;
    public static readonly ComplexTypeReference CT_ObjectStyleDefaults;
    /// <summary>
    /// CT_EmptyElement is one reference among the others and is built the same way.
    /// </summary>
    public static readonly ComplexTypeReference CT_EmptyElement;
    /// <summary>
    /// CT_ColorMapping and CT_ColorMappingOverride are separate; the first is a prefix of the
    /// second.
    /// </summary>
    public static readonly ComplexTypeReference CT_ColorMapping;
    public static readonly ComplexTypeReference CT_ColorMappingOverride;
    public static readonly ComplexTypeReference CT_ColorSchemeAndMapping;
    public static readonly ComplexTypeReference CT_ColorSchemeList;
    /// <summary>
    /// CT_OfficeStyleSheet and CT_ClipboardStyleSheet share the "StyleSheet" suffix, and
    /// CT_BaseStylesOverride sits between them.
    /// </summary>
    public static readonly ComplexTypeReference CT_OfficeStyleSheet;
    public static readonly ComplexTypeReference CT_BaseStylesOverride;
    public static readonly ComplexTypeReference CT_ClipboardStyleSheet;
    /// <summary>
    /// The table references run from CT_TableCellProperties to CT_TableStyleList. CT_TableCell,
    /// CT_TableCellProperties and CT_TableCellBorderStyle share the CT_TableCell prefix.
    /// </summary>
    public static readonly ComplexTypeReference CT_TableCellProperties;
    public static readonly ComplexTypeReference CT_Headers;
    public static readonly ComplexTypeReference CT_TableCol;
    public static readonly ComplexTypeReference CT_TableGrid;
    public static readonly ComplexTypeReference CT_TableCell;
    public static readonly ComplexTypeReference CT_TableRow;
    public static readonly ComplexTypeReference CT_TableProperties;
    public static readonly ComplexTypeReference CT_Table;
    public static readonly ComplexTypeReference CT_Cell3D;
    /// <summary>
    /// CT_ThemeableLineStyle sits among the table style references because of the assignment order.
    /// </summary>
    public static readonly ComplexTypeReference CT_ThemeableLineStyle;
    public static readonly ComplexTypeReference CT_TableStyleTextStyle;
    public static readonly ComplexTypeReference CT_TableCellBorderStyle;
    public static readonly ComplexTypeReference CT_TableBackgroundStyle;
    public static readonly ComplexTypeReference CT_TableStyleCellStyle;
    public static readonly ComplexTypeReference CT_TablePartStyle;
    /// <summary>
    /// CT_TableStyle and CT_TableStyleList are separate; CT_TableStyleTextStyle and
    /// CT_TableStyleCellStyle also start with CT_TableStyle.
    /// </summary>
    public static readonly ComplexTypeReference CT_TableStyle;
    public static readonly ComplexTypeReference CT_TableStyleList;
    /// <summary>
    /// The text references run from CT_TextParagraph to CT_TextField. CT_TextParagraph and
    /// CT_TextParagraphProperties are separate references.
    /// </summary>
    public static readonly ComplexTypeReference CT_TextParagraph;
    public static readonly ComplexTypeReference CT_TextListStyle;
    /// <summary>
    /// Three autofit references, CT_TextNormalAutofit, CT_TextShapeAutofit and CT_TextNoAutofit,
    /// differ only in their middle word.
    /// </summary>
    public static readonly ComplexTypeReference CT_TextNormalAutofit;
    public static readonly ComplexTypeReference CT_TextShapeAutofit;
    public static readonly ComplexTypeReference CT_TextNoAutofit;
    public static readonly ComplexTypeReference CT_TextBodyProperties;
    public static readonly ComplexTypeReference CT_TextBody;
    /// <summary>
    /// Nine CT_TextBullet and bullet-type references follow, from CT_TextBulletColorFollowText to
    /// CT_TextNoBullet.
    /// </summary>
    public static readonly ComplexTypeReference CT_TextBulletColorFollowText;
    public static readonly ComplexTypeReference CT_TextBulletSizeFollowText;
    public static readonly ComplexTypeReference CT_TextBulletSizePercent;
    public static readonly ComplexTypeReference CT_TextBulletSizePoint;
    public static readonly ComplexTypeReference CT_TextBulletTypefaceFollowText;
    public static readonly ComplexTypeReference CT_TextAutonumberBullet;
    public static readonly ComplexTypeReference CT_TextCharBullet;
    public static readonly ComplexTypeReference CT_TextBlipBullet;
    public static readonly ComplexTypeReference CT_TextNoBullet;
    public static readonly ComplexTypeReference CT_TextFont;
    /// <summary>
    /// Three CT_TextUnderline references share that prefix and differ in the words after it.
    /// </summary>
    public static readonly ComplexTypeReference CT_TextUnderlineLineFollowText;
    public static readonly ComplexTypeReference CT_TextUnderlineFillFollowText;
    public static readonly ComplexTypeReference CT_TextUnderlineFillGroupWrapper;
    public static readonly ComplexTypeReference CT_TextCharacterProperties;
    /// <summary>
    /// CT_Boolean sits among the text references because of the assignment order; it is built the
    /// same way as every other CT_ entry.
    /// </summary>
    public static readonly ComplexTypeReference CT_Boolean;
    /// <summary>
    /// CT_TextSpacingPercent and CT_TextSpacingPoint are separate from CT_TextSpacing further down,
    /// which shares their prefix.
    /// </summary>
    public static readonly ComplexTypeReference CT_TextSpacingPercent;
    public static readonly ComplexTypeReference CT_TextSpacingPoint;
    /// <summary>
    /// CT_TextTabStop and CT_TextTabStopList are separate; the first is a prefix of the second.
    /// </summary>
    public static readonly ComplexTypeReference CT_TextTabStop;
    public static readonly ComplexTypeReference CT_TextTabStopList;
    public static readonly ComplexTypeReference CT_TextLineBreak;
    public static readonly ComplexTypeReference CT_TextSpacing;
    public static readonly ComplexTypeReference CT_TextParagraphProperties;
    public static readonly ComplexTypeReference CT_TextField;
    /// <summary>
    /// CT_RegularTextRun is the last field, and its assignment is the last line of the static
    /// constructor. Any field added after it needs a matching assignment there as well.
    /// </summary>
    public static readonly ComplexTypeReference CT_RegularTextRun;
}

namespace Lornetec.Docx.Model.FieldInstructions;

/// OOXML Part 1 - 17.16.5.16 on Date and Time Codes /////
internal enum FieldCode
{
    /// <summary>
    /// Field keywords are grouped by standard section; what each belongs to follows from that
    /// section header.
    /// </summary>
    CreateDate,
    Date,
    EditTime,
    PrintDate,
    SaveDate,
    Time,
    ///// OOXML Part 1 - 17.16.5.12 on Document Information Codes /////
    Compare,
    DocVariable,
    GoToButton,
    If,
    MacroButton,

    Print,
    ///// OOXML Part 1 - 17.16.5.25 on Document Property Codes /////
    Author,
    Comments,
    DocProperty,
    Filename,
    Filesize,
    Keywords,
    LastSavedBy,
    NumChars,
    NumPages,
    NumWords,
    Subject,
    Template,
    Title,
    ///// OOXML Part 1 - 17.16.5.14 on Equation and Symbol Field Codes /////
    Eq,

    Advance,
    Symbol,
    ///// OOXML Part 1 - 17.16.5.15 on Form Field Codes /////
    FormCheckbox,
    FormDropDown,

    FormText,
    ///// OOXML Part 1 - 17.16.5.28 on Index and Table Field Codes /////
    Index,
    Rd,
    Ta,
    Tc,
    Toa,
    Toc,
    Xe,
    ///// OOXML Part 1 - 17.16.5.1 on Field Codes /////
    AutoText,
    AutoTextList,
    Bibliography,
    Citation,
    Hyperlink,
    IncludePicture,
    IncludeText,
    Link,
    NoteRef,
    PageRef,
    Quote,
    Ref,
    StyleRef,
    ///// OOXML Part 1 - 17.16.5.17 on Mail Merge Field Codes /////
    AddressBlock,

    Ask,
    Database,
    FillIn,
    GreetingLine,
    MergeField,
    MergeRec,
    MergeSeq,
    Next,
    NextIf,
    Set,
    SkipIf,
    ///// OOXML Part 1 - 17.16.5.19 on Numbering Field Codes /////
    ListNum,

    Page,
    RevNum,
    Section,
    SectionPages,
    Seq,
    ///// OOXML Part 1 - 17.16.5.22 on User Information Field Codes /////
    UserAddress,

    UserInitial,
    Username,
    ///// OOXML Part 1 - 17.16.5.3 on Automatic Number Field Codes /////
    AutoNum,
    AutoNumLgl,
    AutoNumOut,
    ///// OOXML Part 1 - 17.16.5.31 on Other Field Codes /////
    Barcode,
    BidiOutline,
    Info
}

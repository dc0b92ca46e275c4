namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// A legacy form check box: a Wingdings glyph drawn for the box per
/// MS-DOCX section 2.6.1.10 (CT_FFCheckBox): the glyph is
/// F0A8 (☐) when <see cref="Checked"/> is off and F0FE (☑) when on, and
/// its em box spans the run's font size — well above the line box it
/// sits in. <see cref="BoxSizePoints"/> is the effective box: a
/// positive fixed <c>w:sz</c> when one was declared, otherwise the auto
/// size Word actually renders (the non-positive fixed size
/// "Word seems to treat ... as automatic").
/// </summary>
internal sealed record FormCheckBoxModel(
	RunProperties Style,
	double BoxSizePoints,
	bool Checked) : Inline;

namespace Lornetec.Docx.Rendering;

namespace Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Compare.TmpF { internal interface IDocxDocumentFactory { Lornetec.Docx.Format.DocxDocument Open(string f, bool e, Lornetec.Docx.Format.DocxOpenOptions o = null); } }

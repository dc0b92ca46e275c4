// The cleaners name schema names as XNames.W.p etc.; XNames is a namespace in Lornetec.Docx.Schema (047),
// which a plain `using Lornetec.Docx.Schema;` does not bring into scope.
global using XNames = Lornetec.Docx.Schema.XNames;

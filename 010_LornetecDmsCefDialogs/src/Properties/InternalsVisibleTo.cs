using System.Runtime.CompilerServices;

// The iManage sign-in browser (085) opens its pop-ups with the dialogs' top-most life-span handler.
[assembly: InternalsVisibleTo("Lornetec.Dms.Imanage.Tools")]

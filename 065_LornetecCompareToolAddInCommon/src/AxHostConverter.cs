/*
 * Converts a System.Drawing image to an OLE IPictureDisp by subclassing AxHost to reach its
 * protected static converter.
 */
using System;

namespace Lornetec.CompareTool.AddIn.Common;

using System.Windows.Forms;
using System.Drawing;
using stdole;

public class AxHostConverter : AxHost
{
    private AxHostConverter() : base(string.Empty)
    {
    }

    public static IPictureDisp Convert(Image image)
    {
        return (IPictureDisp) GetIPictureDispFromPicture(image);
    }
}

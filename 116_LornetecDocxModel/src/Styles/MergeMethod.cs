/*
 * Names three merge contexts and declares a delegate that combines two style property containers
 * of one type into one.
 */
using Lornetec.Docx.Model.Styles.PropertyContainers;

namespace Lornetec.Docx.Model.Styles
{

    public enum MergeMethod
    {
        WithinStyleChain,
        AcrossStyleChain,
        DirectStyling
    }

    public delegate T Merge<T>(T left, T right) where T 
        : StylePropertyContainer;
}

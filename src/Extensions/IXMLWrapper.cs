/*
 * Reads the text found at the end of a path of child element names, as an interface.
 */
using System.Xml.Linq;

namespace Brimeto.Ag.FarmModel.Extensions
{
    internal interface IXMLWrapper
    {
        string GetValue(XElement element, params string[] path);
    }
}

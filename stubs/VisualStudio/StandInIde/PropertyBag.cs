// Stand-in for Visual Studio 2022's IDE part: the property bag (OLE IPropertyBag) the solution hands a package for its
// solution properties. Values are strings kept verbatim; reading a missing name throws ArgumentException
// (E_INVALIDARG), which the package relies on.
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.VisualStudio.OLE.Interop;

namespace VisualStudioStandIn
{
    internal sealed class PropertyBag : IPropertyBag
    {
        public PropertyBag(List<KeyValuePair<string, string>> properties = null)
        {
            Properties = properties ?? new List<KeyValuePair<string, string>>();
        }

        // In the order written; a second write of a name replaces its value in place.
        public List<KeyValuePair<string, string>> Properties { get; }

        public void Write(string pszPropName, ref object pVar)
        {
            KeyValuePair<string, string> entry = new KeyValuePair<string, string>(pszPropName, Convert.ToString(pVar, CultureInfo.InvariantCulture));
            int at = Properties.FindIndex(p => p.Key == pszPropName);
            if (at < 0)
            {
                Properties.Add(entry);
            }
            else
            {
                Properties[at] = entry;
            }
        }

        public void Read(string pszPropName, out object pVar, IErrorLog pErrorLog, uint VARTYPE, object pUnkObj)
        {
            int at = Properties.FindIndex(p => p.Key == pszPropName);
            if (at < 0)
            {
                throw new ArgumentException("no property " + pszPropName, nameof(pszPropName));
            }
            pVar = Properties[at].Value;
        }
    }
}

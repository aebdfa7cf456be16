/*
 * COM interop view of the HTML document, limited to what listeenregistrements needs: write loads
 * the downloaded page text, after which all enumerates its parsed elements.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;

namespace mshtml
{
    [ComImport]
    [Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
    [TypeIdentifier("", "mshtml.IHTMLDocument2")]
    public interface IHTMLDocument2 : IHTMLDocument
    {
        [DispId(1003)]
        IHTMLElementCollection all { [DispId(1003)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Interface)]
        get; }

        /// <summary>
        /// params lets a lone string be passed; it is marshaled as a SAFEARRAY of VARIANTs.
        /// </summary>
        [TypeLibFunc(64)]
        [DispId(1054)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        void write([In] [MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_VARIANT)] params object[] psarray);
    }
}

/*
 * COM interop view of a parsed HTML element, exposing the tag name and outer text that
 * listeenregistrements reads to pick out video links.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security;

namespace mshtml
{
    [ComImport]
    [Guid("3050F1FF-98B5-11CF-BB82-00AA00BDCE0B")]
    [TypeIdentifier]
    public interface IHTMLElement
    {
        /// <summary>
        /// Returned as a BSTR; listeenregistrements matches it against "A" exactly, case included.
        /// </summary>
        [DispId(-2147417108)]
        string tagName { [DispId(-2147417108)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; }

        [DispId(-2147417083)]
        string outerText { [DispId(-2147417083)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        get; [DispId(-2147417083)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [param: In]
        [param: MarshalAs(UnmanagedType.BStr)]
        set; }
  }
}

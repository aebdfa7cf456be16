/*
 * COM interop view of the element collection returned by IHTMLDocument2.all, made enumerable from
 * C# with foreach.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;

namespace mshtml
{
    [ComImport]
    [Guid("3050F21F-98B5-11CF-BB82-00AA00BDCE0B")]
    [TypeIdentifier]
    [DefaultMember("item")]
    public interface IHTMLElementCollection : IEnumerable
    {
        /// <summary>
        /// The custom marshaler wraps the COM enumerator as a .NET IEnumerator, which is what lets
        /// the foreach in listeenregistrements walk the elements.
        /// </summary>
        [DispId(-4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();

        /// <summary>
        /// Default member, so the collection can be indexed; elements come back as IDispatch
        /// objects.
        /// </summary>
        [DispId(0)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object item([In] [Optional] [MarshalAs(UnmanagedType.Struct)] object name, [In] [Optional] [MarshalAs(UnmanagedType.Struct)] object index);
    }
}

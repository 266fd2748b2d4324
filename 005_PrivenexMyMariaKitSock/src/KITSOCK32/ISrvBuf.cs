/*
 * Declares a COM interface, imported by its GUID, for a buffer of lines and fields. It carries
 * Host, Service and WorkSpace string settings, a line count, a per-line value, field get and set
 * by short line and field indices, Clear, Call with an optional ADO recordset, and a FinBuffer
 * integer. Each accessor and method has a fixed DispId, and strings cross the boundary as BSTRs.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace KITSOCK32
{
    [ComImport]
    [Guid("28F5811A-3C3E-44E4-937B-47E1116BD881")]
    public interface ISrvBuf
    {
        [DispId(1)]
        string Host
        {
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(1)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(2)]
        string Service
        {
            [DispId(2)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(2)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(3)]
        string WorkSpace
        {
            [DispId(3)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [DispId(3)]
            [param: In, MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(4)]
        short MaxLine
        {
            [DispId(4)]
            get;
        }

        /// <summary>
        /// IndexerName makes other .NET languages see this indexer as MaxField rather than Item; it
        /// shares DispId 5 with its getter.
        /// </summary>
        [IndexerName("MaxField")]
        [DispId(5)]
        short this[[In] short pLine]
        {
            [DispId(5)]
            get;
        }

        [DispId(12)]
        void SetField([In] short pLine, [In] short pField, [In, MarshalAs(UnmanagedType.BStr)] string pStr);

        [DispId(13)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetField([In] short pLine, [In] short pField);

        [DispId(14)]
        void Clear();

        /// <summary>
        /// Optional lets callers leave out the recordset, which is marshalled as a COM interface
        /// pointer.
        /// </summary>
        [DispId(15)]
        void Call([In, Optional, MarshalAs(UnmanagedType.Interface)] ADODB._Recordset ppRS);

        [DispId(16)]
        int FinBuffer
        {
            [DispId(16)]
            get;
            [DispId(16)]
            [param: In]
            set;
        }
    }
}

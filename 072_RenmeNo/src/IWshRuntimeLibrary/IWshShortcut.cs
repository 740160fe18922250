/*
 * Gives managed code a COM interop view of the Windows Script Host shortcut object. Callers set a
 * shortcut's target, arguments, icon, hotkey and working directory, then write it with Save. The
 * interface is matched by its GUID, and TypeIdentifier makes it equivalent to the same interface
 * in an interop assembly. COM calls go by vtable slot in declared order, so the accessors and gap
 * methods must stay in this sequence.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Reflection;

namespace IWshRuntimeLibrary
{
    /// <summary>
    /// The GUID must equal the COM interface's IID, or the cast from the shortcut object fails.
    /// </summary>
    [Guid("F935DC23-1CF0-11D0-ADB9-00C04FD58A0B")]
    [DefaultMember("FullName")]
    [TypeIdentifier]
    [ComImport]
    public interface IWshShortcut
    {
        /// <summary>
        /// DispId 0 makes FullName the default member, as DefaultMember says. It has only a getter,
        /// so it is read-only.
        /// </summary>
        [DispId(0)]
        string FullName
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.BStr)]
            [DispId(0)]
            get;
        }

        /// <summary>
        /// Strings cross as BSTRs both ways, through the MarshalAs on each getter's return and each
        /// setter's parameter. The same pattern repeats for every string property below.
        /// </summary>
        [DispId(1000)]
        string Arguments
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1000)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1000)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1001)]
        string Description
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1001)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1001)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(1002)]
        string Hotkey
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1002)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            [DispId(1002)]
            set;
        }

        [DispId(1003)]
        string IconLocation
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1003)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1003)]
            [param: MarshalAs(UnmanagedType.BStr)]
            [param: In]
            set;
        }

        /// <summary>
        /// The runtime reads this name as a gap of one vtable slot between IconLocation and
        /// TargetPath. Removing it would shift every later accessor onto the wrong COM method.
        /// </summary>
        void _VtblGap1_1();

        [DispId(1005)]
        string TargetPath
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1005)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1005)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// An int needs no MarshalAs and passes as a plain 32-bit value.
        /// </summary>
        [DispId(1006)]
        int WindowStyle
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1006)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1006)]
            [param: In]
            set;
        }

        [DispId(1007)]
        string WorkingDirectory
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1007)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            [DispId(1007)]
            set;
        }

        /// <summary>
        /// Skips one more slot so that Save lands on its own vtable entry.
        /// </summary>
        void _VtblGap2_1();

        /// <summary>
        /// Persists the values set above, so set the properties before calling it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2001)]
        void Save();
    }
}

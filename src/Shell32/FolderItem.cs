/*
 * Declares a COM interop view of the shell folder item dispatch interface, exposing a read-write
 * name, a read-only path and a link object marshalled as IDispatch. With TypeIdentifier and the
 * Guid, the runtime treats it as equivalent to any other type carrying the same GUID, instead of
 * matching by assembly.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// This file has Shell32 namespace to avoid wrapper creation due to same guids from different libraries

namespace Shell32
{
	[ComImport]
	[TypeIdentifier]
	[Guid("FAC32C80-CBE4-11CE-8350-444553540000")]
	[DefaultMember("Name")]
		public interface FolderItem
	{
		[DispId(0)]
		string Name
		{
			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
			[param: In]
			[param: MarshalAs(UnmanagedType.BStr)]
			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			set;
		}

		[DispId(1610743812)]
		string Path
		{
			[DispId(1610743812)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(1610743813)]
		object GetLink
		{
			[DispId(1610743813)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}
	}
}

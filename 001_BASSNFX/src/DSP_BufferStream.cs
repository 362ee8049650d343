/*
 * Wraps a native buffer-stream DSP object from BASS_NFX_DSP_BufferStream_Plain in a managed
 * IDisposable. A constructor creates the native object and keeps its address in pInner. Every
 * property and method then passes that address first to a matching native export declared with the
 * thiscall convention, so the only state kept here is the pointer. Where the native side takes or
 * returns unsigned values, the public ints are reinterpreted bit for bit as UInt32. Dispose or the
 * finalizer deletes the native object and sets the pointer back to zero.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace BASS_NFX
{
	public class DSP_BufferStream : IDisposable
	{
		/// <summary>
		/// Address of the native object. IntPtr is pointer-sized in both 32- and 64-bit processes.
		/// It is zero after DeleteInner.
		/// </summary>
		[MarshalAs(UnmanagedType.SysInt)]
		private IntPtr pInner;

		/// <summary>
		/// Creates the native object bound to a channel and a DSP priority. The returned address is
		/// the class's only link to that object.
		/// </summary>
		[return: MarshalAs(UnmanagedType.SysInt)]
		[DllImport("BASS_NFX_DSP_BufferStream_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static IntPtr _NewEasyBufferStream(UInt32 channel, Int32 priority);

		/// <summary>
		/// Both creation externs share the managed name _NewEasyBufferStream, and exported names in
		/// a DLL are unique. EntryPoint therefore sends this parameterless overload to its own
		/// export. The other overload binds by its managed name, so renaming it changes the export
		/// that is looked up.
		/// </summary>
		[return: MarshalAs(UnmanagedType.SysInt)]
		[DllImport("BASS_NFX_DSP_BufferStream_Plain", EntryPoint = "_NewEasyBufferStreamEmpty", CallingConvention = CallingConvention.ThisCall)]
		extern private static IntPtr _NewEasyBufferStream();

		/// <summary>
		/// channel is cast unchecked to UInt32, which keeps its bits: -1 arrives as 4294967295.
		/// </summary>
		public DSP_BufferStream(int channel, int priority)
		{
			pInner = _NewEasyBufferStream((UInt32)channel, priority);
		}

		public DSP_BufferStream()
		{
			pInner = _NewEasyBufferStream();
		}

		[DllImport("BASS_NFX_DSP_BufferStream_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _DeleteEasyDSPBufferStream(IntPtr ptr);
		/// <summary>
		/// Zeroing pInner after the delete call makes IsAssigned report false from then on, instead
		/// of querying a deleted object.
		/// </summary>
		private void DeleteInner()
		{
			_DeleteEasyDSPBufferStream(pInner);
			pInner = IntPtr.Zero;
		}

		/// <summary>
		/// The &amp;&amp; short-circuits, so a zero pointer returns false without calling
		/// _IsAssigned. Otherwise any nonzero native result counts as true.
		/// </summary>
		public bool IsAssigned
		{
			get
			{
				if (pInner != IntPtr.Zero && _IsAssigned(pInner) != 0)
				{
					return true;
				}
				return false;
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_DSP_BufferStream_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _IsAssigned(IntPtr pInner);

		/// <summary>
		/// Handles round-trip through unchecked casts. A native value of 0x80000001 reads back as
		/// -2147483647, and writing that int sends the same bits back.
		/// </summary>
		public int ChannelHandle
		{
			get
			{
				return (int)_GetChannelHandle(pInner);
			}

			set
			{
				_SetChannelHandle(pInner, (UInt32)value);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_DSP_BufferStream_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetChannelHandle(IntPtr pInner);

		[DllImport("BASS_NFX_DSP_BufferStream_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetChannelHandle(IntPtr pInner, UInt32 value);

		public int DSPPriority
		{
			get
			{
				return _GetPriority(pInner);
			}

			set
			{
				_SetPriority(pInner, value);
			}
		}

		[return: MarshalAs(UnmanagedType.I4)]
		[DllImport("BASS_NFX_DSP_BufferStream_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Int32 _GetPriority(IntPtr pInner);

		[DllImport("BASS_NFX_DSP_BufferStream_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetPriority(IntPtr pInner, Int32 value);

		/// <summary>
		/// Unlike the other handle getters, this export returns a signed Int32, so no cast is
		/// applied.
		/// </summary>
		public int BufferStream
		{
			get
			{
				return _GetBufferStream(pInner);
			}
		}

		[return: MarshalAs(UnmanagedType.I4)]
		[DllImport("BASS_NFX_DSP_BufferStream_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Int32 _GetBufferStream(IntPtr pInner);

		public int BufferStreamFlags
		{
			get
			{
				return (int)_GetBufferStreamFlags(pInner);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_DSP_BufferStream_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetBufferStreamFlags(IntPtr pInner);

		public int OutputHandle
		{
			get
			{
				return (int)_GetOutputHandle(pInner);
			}

			set
			{
				_SetOutputHandle(pInner, (UInt32)value);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_DSP_BufferStream_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetOutputHandle(IntPtr pInner);

		[DllImport("BASS_NFX_DSP_BufferStream_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetOutputHandle(IntPtr pInner, UInt32 value);

		/// <summary>
		/// The native side holds a 32-bit number. The setter sends 1 or 0, and the getter treats
		/// any nonzero value as true.
		/// </summary>
		public bool IsOutputBuffered
		{
			[return: MarshalAs(UnmanagedType.I1)]
			get
			{
				return _GetOutputBuffered(pInner) != 0;
			}

			set
			{
				_SetOutputBuffered(pInner, value ? 1 : 0);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_DSP_BufferStream_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetOutputBuffered(IntPtr pInner);

		[DllImport("BASS_NFX_DSP_BufferStream_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetOutputBuffered(IntPtr pInner, [MarshalAs(UnmanagedType.U4)] Int32 value);

		/// <summary>
		/// ConfigBuffer is written as unsigned bits, so -1 becomes 4294967295. ConfigBufferLength
		/// is a separate read-only export returning a signed value.
		/// </summary>
		public int ConfigBuffer
		{
			get
			{
				return (int)_GetConfigBuffer(pInner);
			}

			set
			{
				_SetConfigBuffer(pInner, (UInt32)value);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_DSP_BufferStream_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetConfigBuffer(IntPtr pInner);

		[DllImport("BASS_NFX_DSP_BufferStream_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetConfigBuffer(IntPtr pInner, UInt32 value);

		public int ConfigBufferLength
		{
			get
			{
				return _GetConfigBufferLength(pInner);
			}
		}

		[return: MarshalAs(UnmanagedType.I4)]
		[DllImport("BASS_NFX_DSP_BufferStream_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Int32 _GetConfigBufferLength(IntPtr pInner);

		/// <summary>
		/// The position crosses as a signed Int32 in both directions, with no range check on this
		/// side.
		/// </summary>
		public int BufferPosition
		{
			get
			{
				return _GetPosition(pInner);
			}

			set
			{
				_SetPosition(pInner, value);
			}
		}

		[return: MarshalAs(UnmanagedType.I4)]
		[DllImport("BASS_NFX_DSP_BufferStream_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Int32 _GetPosition(IntPtr pInner);

		[DllImport("BASS_NFX_DSP_BufferStream_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetPosition(IntPtr pInner, Int32 value);

		[DllImport("BASS_NFX_DSP_BufferStream_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _ClearBuffer(IntPtr pInner);
		public void ClearBuffer()
		{
			_ClearBuffer(pInner);
		}

		/// <summary>
		/// Runs only if Dispose() was never called, and takes the same DeleteInner path.
		/// </summary>
		~DSP_BufferStream()
		{
			this.Dispose(false);
		}
		/// <summary>
		/// The disposing flag is not consulted: both the explicit path and the finalizer path
		/// delete the native object.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			DeleteInner();
		}
		/// <summary>
		/// SuppressFinalize comes after the deletion, so the finalizer never runs DeleteInner a
		/// second time for this instance.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

/*
 * Wraps a native ASIO full-duplex helper from BASS_NFX_FD_ASIO_Plain. The parameterless
 * constructor creates the native object. Its channels, samples-needed count, bypass flag and
 * buffer size are then read or written through members that pass the stored pointer to thiscall
 * exports. CreateFullDuplexOutputStream returns a stream handle, and Start reports success as a
 * bool. Disposal calls the native clean-up export and then the delete export on the same pointer
 * before clearing it.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace BASS_NFX
{
	public class EasyAsioHandler : IDisposable
	{
		[MarshalAs(UnmanagedType.SysInt)]
		private IntPtr pInner;

		/// <summary>
		/// The return is declared SysUInt while the field is a signed IntPtr. Both are
		/// pointer-sized, so the address is stored unchanged.
		/// </summary>
		[return: MarshalAs(UnmanagedType.SysUInt)]
		[DllImport("BASS_NFX_FD_ASIO_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static IntPtr _NewEasyAsio();

		public EasyAsioHandler()
		{
			pInner = _NewEasyAsio();
		}

		[DllImport("BASS_NFX_FD_ASIO_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _CleanAll(IntPtr ptr);
		[DllImport("BASS_NFX_FD_ASIO_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _DeleteAsio(IntPtr ptr);
		/// <summary>
		/// _CleanAll runs while the object is still live, then _DeleteAsio receives the same
		/// address. pInner is zeroed only after both calls.
		/// </summary>
		private void DeleteInner()
		{
			_CleanAll(pInner);
			_DeleteAsio(pInner);
			pInner = IntPtr.Zero;
		}

		/// <summary>
		/// Backed by the native source-channel accessors. The value is cast bit for bit between int
		/// and UInt32.
		/// </summary>
		public int OutputChannel
		{
			get
			{
				return (int)_GetSourceChannel(pInner);
			}

			set
			{
				_SetSourceChannel(pInner, (UInt32)value);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_FD_ASIO_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetSourceChannel(IntPtr pInner);

		[DllImport("BASS_NFX_FD_ASIO_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetSourceChannel(IntPtr pInner, UInt32 value);

		/// <summary>
		/// Unlike OutputChannel, this is a signed Int32 at the native boundary, so -1 passes as -1
		/// without a cast.
		/// </summary>
		public int InputChannel
		{
			get
			{
				return _GetInputChannel(pInner);
			}

			set
			{
				_SetInputChannel(pInner, value);
			}
		}

		[return: MarshalAs(UnmanagedType.I4)]
		[DllImport("BASS_NFX_FD_ASIO_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Int32 _GetInputChannel(IntPtr pInner);

		[DllImport("BASS_NFX_FD_ASIO_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetInputChannel(IntPtr pInner, Int32 value);

		public int BassSamplesNeeded
		{
			get
			{
				return _GetSamplesNeeded(pInner);
			}

			set
			{
				_SetSamplesNeeded(pInner, value);
			}
		}

		[DllImport("BASS_NFX_FD_ASIO_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetBypassFullDuplex(IntPtr pInner, [MarshalAs(UnmanagedType.U4)] Int32 value);

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_FD_ASIO_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetBypassFullDuplex(IntPtr pInner);

		public bool BypassFullDuplex
		{
			[return: MarshalAs(UnmanagedType.I1)]
			get
			{
				return _GetBypassFullDuplex(pInner) != 0;
			}

			set
			{
				_SetBypassFullDuplex(pInner, value ? 1 : 0);
			}
		}

		[return: MarshalAs(UnmanagedType.I4)]
		[DllImport("BASS_NFX_FD_ASIO_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Int32 _GetSamplesNeeded(IntPtr pInner);

		[DllImport("BASS_NFX_FD_ASIO_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetSamplesNeeded(IntPtr pInner, Int32 value);

		[DllImport("BASS_NFX_FD_ASIO_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetBufferSize(IntPtr pInner, [MarshalAs(UnmanagedType.U4)] UInt32 size);
		/// <summary>
		/// The size is cast to UInt32, so -1 arrives as 4294967295. FullDuplexBufferLength reads
		/// the size back as a signed int.
		/// </summary>
		public void AllocFullDuplexBuffer(int size)
		{
			_SetBufferSize(pInner, (UInt32)size);
		}

		[return: MarshalAs(UnmanagedType.I4)]
		[DllImport("BASS_NFX_FD_ASIO_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Int32 _GetBufferSize(IntPtr pInner);
		public int FullDuplexBufferLength
		{
			get
			{
				return _GetBufferSize(pInner);
			}
		}

		[DllImport("BASS_NFX_FD_ASIO_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetAsioProc(IntPtr pInner, [MarshalAs(UnmanagedType.U4)] Int32 asioProc);

		/// <summary>
		/// The selector int is marshalled as a 4-byte unsigned value without conversion.
		/// </summary>
		public void SelectAsioProc(int asioProc)
		{
			_SetAsioProc(pInner, asioProc);
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_FD_ASIO_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _CreateFullDuplexOutputStream(IntPtr pInner, [MarshalAs(UnmanagedType.U4)] UInt32 freq, [MarshalAs(UnmanagedType.U4)] UInt32 chans, [MarshalAs(UnmanagedType.U4)] UInt32 flags, [MarshalAs(UnmanagedType.U4)] Int32 buffered);

		/// <summary>
		/// buffered becomes 1 or 0. The native UInt32 result is cast to int, so a handle with the
		/// top bit set comes back negative.
		/// </summary>
		public int CreateFullDuplexOutputStream(int freq, int chans, int flags, [MarshalAs(UnmanagedType.I1)] bool buffered)
		{
			return (int)_CreateFullDuplexOutputStream(pInner, (UInt32)freq, (UInt32)chans, (UInt32)flags, buffered ? 1 : 0);
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_FD_ASIO_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Int32 _Start(IntPtr pInner, [MarshalAs(UnmanagedType.I4)] Int32 input, [MarshalAs(UnmanagedType.U4)] UInt32 channel);
		/// <summary>
		/// input is sent as 1 or 0 and channel as its UInt32 bits. Any nonzero native result means
		/// true.
		/// </summary>
		[return: MarshalAs(UnmanagedType.I1)]
		public bool Start([MarshalAs(UnmanagedType.I1)] bool input, int channel)
		{
			return _Start(pInner, input ? 1 : 0, (UInt32)channel) != 0;
		}

		/// <summary>
		/// Only reached when Dispose() was skipped.
		/// </summary>
		~EasyAsioHandler()
		{
			this.Dispose(false);
		}
		/// <summary>
		/// Cleans and deletes the native object regardless of disposing.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			DeleteInner();
		}
		/// <summary>
		/// Suppressing finalization stops a second clean-and-delete on the same pointer.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

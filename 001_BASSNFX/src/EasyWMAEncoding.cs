/*
 * Wraps a native WMA encoding helper from BASS_NFX_WMAEnc_Plain. SetDSP calls the native _Start
 * with a channel and an initial paused flag. Pause toggles pausing, RemoveDSP calls _Stop, and
 * ByteSend reads a 64-bit byte count. EncoderHandle reads or writes a handle on the same object.
 * Disposal deletes the native object through its delete export and zeroes the pointer.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace BASS_NFX
{
	public class EasyWMAEncoding : IDisposable
	{
		[MarshalAs(UnmanagedType.SysInt)]
		private IntPtr pInner;

		[return: MarshalAs(UnmanagedType.SysUInt)]
		[DllImport("BASS_NFX_WMAEnc_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static IntPtr _NewEasyWMAEnc();

		public EasyWMAEncoding()
		{
			pInner = _NewEasyWMAEnc();
		}

		[DllImport("BASS_NFX_WMAEnc_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _DeleteEasyWMAEnc(IntPtr ptr);
		private void DeleteInner()
		{
			_DeleteEasyWMAEnc(pInner);
			pInner = IntPtr.Zero;
		}

		/// <summary>
		/// The encoder handle round-trips through unchecked int/UInt32 casts, so its bits are
		/// preserved.
		/// </summary>
		public int EncoderHandle
		{
			get
			{
				return (int)_GetEncoder(pInner);
			}

			set
			{
				_SetEncoder(pInner, (UInt32)value);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_WMAEnc_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetEncoder(IntPtr pInner);

		[DllImport("BASS_NFX_WMAEnc_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetEncoder(IntPtr pInner, UInt32 value);

		/// <summary>
		/// Returned as a signed 64-bit value with no conversion.
		/// </summary>
		public long ByteSend
		{
			get
			{
				return _GetBytes(pInner);
			}
		}

		[return: MarshalAs(UnmanagedType.I8)]
		[DllImport("BASS_NFX_WMAEnc_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Int64 _GetBytes(IntPtr pInner);

		[DllImport("BASS_NFX_WMAEnc_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _Pause(IntPtr pInner, [MarshalAs(UnmanagedType.U4)] Int32 paused);
		/// <summary>
		/// paused is sent as 1 or 0.
		/// </summary>
		public void Pause([MarshalAs(UnmanagedType.I1)] bool paused)
		{
			_Pause(pInner, paused ? 1 : 0);
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_WMAEnc_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Int32 _Start(IntPtr pInner, [MarshalAs(UnmanagedType.U4)] UInt32 handle, [MarshalAs(UnmanagedType.U4)] Int32 paused);
		/// <summary>
		/// channel becomes UInt32 bits and paused becomes 1 or 0. The result is true for any
		/// nonzero native return.
		/// </summary>
		[return: MarshalAs(UnmanagedType.I1)]
		public bool SetDSP(int channel, [MarshalAs(UnmanagedType.I1)] bool paused)
		{
			return _Start(pInner, (UInt32)channel, paused ? 1 : 0) != 0;
		}

		[DllImport("BASS_NFX_WMAEnc_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _Stop(IntPtr pInner);
		/// <summary>
		/// Calls the native _Stop export; the object itself stays allocated until disposal.
		/// </summary>
		public void RemoveDSP()
		{
			_Stop(pInner);
		}

		~EasyWMAEncoding()
		{
			this.Dispose(false);
		}
		/// <summary>
		/// Both disposal paths end in DeleteInner.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			DeleteInner();
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

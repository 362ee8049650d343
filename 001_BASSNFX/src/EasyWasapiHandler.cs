/*
 * Wraps a native WASAPI full-duplex helper from BASS_NFX_WASAPI_Plain. Init passes device, format
 * and timing values to the native object. SelectWasapiProc picks a native procedure by number, and
 * CreateFullDuplexOutputStream returns a stream handle. The source, input and output channel
 * handles, left and right volumes, samples-needed count and bypass flag are read and written
 * directly on the native object, with no managed copy. Disposal runs the native clean-up export,
 * then the delete export, on the same pointer.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace BASS_NFX
{
	public class EasyWasapiHandler : IDisposable
	{
		[MarshalAs(UnmanagedType.SysInt)]
		private IntPtr pInner;

		[return: MarshalAs(UnmanagedType.SysInt)]
		[DllImport("BASS_NFX_WASAPI_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static IntPtr _NewEasyWasapi();

		public EasyWasapiHandler()
		{
			pInner = _NewEasyWasapi();
		}

		[DllImport("BASS_NFX_WASAPI_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _CleanAll(IntPtr ptr);

		[DllImport("BASS_NFX_WASAPI_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _DeleteEasyWasapi(IntPtr ptr);
		/// <summary>
		/// Clean-up and delete both need the live address, so the pointer is zeroed last.
		/// </summary>
		private void DeleteInner()
		{
			_CleanAll(pInner);
			_DeleteEasyWasapi(pInner);
			pInner = IntPtr.Zero;
		}

		/// <summary>
		/// All three channel properties cast bit for bit, so a handle such as 0x80000002 reads as
		/// -2147483646.
		/// </summary>
		public int SourceChannel
		{
			get
			{
				return (int)_GetSource(pInner);
			}

			set
			{
				_SetSource(pInner, (UInt32)value);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_WASAPI_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetSource(IntPtr pInner);

		[DllImport("BASS_NFX_WASAPI_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetSource(IntPtr pInner, UInt32 value);

		public int InputChannel
		{
			get
			{
				return (int)_GetInputChannel(pInner);
			}

			set
			{
				_SetInputChannel(pInner, (UInt32)value);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_WASAPI_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetInputChannel(IntPtr pInner);

		[DllImport("BASS_NFX_WASAPI_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetInputChannel(IntPtr pInner, UInt32 value);

		public int OutputChannel
		{
			get
			{
				return (int)_GetOutputChannel(pInner);
			}

			set
			{
				_SetOutputChannel(pInner, (UInt32)value);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_WASAPI_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetOutputChannel(IntPtr pInner);

		[DllImport("BASS_NFX_WASAPI_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetOutputChannel(IntPtr pInner, UInt32 value);

		/// <summary>
		/// Volumes are forwarded as they are. Unlike EasyRecording, nothing here clamps them or
		/// combines them with a pan.
		/// </summary>
		public float VolL
		{
			get
			{
				return _GetVolL(pInner);
			}

			set
			{
				_SetVolL(pInner, value);
			}
		}

		[return: MarshalAs(UnmanagedType.R4)]
		[DllImport("BASS_NFX_WASAPI_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Single _GetVolL(IntPtr pInner);

		[DllImport("BASS_NFX_WASAPI_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetVolL(IntPtr pInner, Single value);

		public float VolR
		{
			get
			{
				return _GetVolR(pInner);
			}

			set
			{
				_SetVolR(pInner, value);
			}
		}

		[return: MarshalAs(UnmanagedType.R4)]
		[DllImport("BASS_NFX_WASAPI_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Single _GetVolR(IntPtr pInner);

		[DllImport("BASS_NFX_WASAPI_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetVolR(IntPtr pInner, Single value);

		/// <summary>
		/// The setter binds to the export named _SetSampleNeeded, without the plural s of the
		/// getter's _GetSamplesNeeded. Extern names are looked up verbatim, so keep each as it is.
		/// </summary>
		public int BassSamplesNeeded
		{
			get
			{
				return _GetSamplesNeeded(pInner);
			}

			set
			{
				_SetSampleNeeded(pInner, value);
			}
		}

		[return: MarshalAs(UnmanagedType.I4)]
		[DllImport("BASS_NFX_WASAPI_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Int32 _GetSamplesNeeded(IntPtr pInner);

		[DllImport("BASS_NFX_WASAPI_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetSampleNeeded(IntPtr pInner, Int32 value);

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

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_WASAPI_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetBypassFullDuplex(IntPtr pInner);

		/// <summary>
		/// Declared without a MarshalAs attribute, but Int32 still crosses as a 4-byte value, like
		/// the U4 form used elsewhere.
		/// </summary>
		[DllImport("BASS_NFX_WASAPI_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetBypassFullDuplex(IntPtr pInner, Int32 value);

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_WASAPI_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _CreateFullDuplexOutputStream(IntPtr pInner, [MarshalAs(UnmanagedType.U4)] UInt32 freq, [MarshalAs(UnmanagedType.U4)] UInt32 chans, [MarshalAs(UnmanagedType.U4)] UInt32 flags, [MarshalAs(UnmanagedType.U4)] Int32 buffered);

		/// <summary>
		/// buffered is sent as 1 or 0. A returned handle with the top bit set appears as a negative
		/// int.
		/// </summary>
		public int CreateFullDuplexOutputStream(int freq, int chans, int flags, [MarshalAs(UnmanagedType.I1)] bool buffered)
		{
			return (int)_CreateFullDuplexOutputStream(pInner, (UInt32)freq, (UInt32)chans, (UInt32)flags, buffered ? 1 : 0);
		}

		[DllImport("BASS_NFX_WASAPI_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetWasapiProc(IntPtr pInner, [MarshalAs(UnmanagedType.U4)] UInt32 wasapiProc);

		/// <summary>
		/// The selector is cast to UInt32 before it is passed.
		/// </summary>
		public void SelectWasapiProc(int wasapiProc)
		{
			_SetWasapiProc(pInner, (UInt32)wasapiProc);
		}

		/// <summary>
		/// device stays a signed Int32 although it is marked U4, so -1 crosses as 0xFFFFFFFF.
		/// buffer and period are floats passed unchanged.
		/// </summary>
		[return: MarshalAs(UnmanagedType.I4)]
		[DllImport("BASS_NFX_WASAPI_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Int32 _Init(IntPtr pInner, [MarshalAs(UnmanagedType.U4)] Int32 device, [MarshalAs(UnmanagedType.U4)] UInt32 freq, [MarshalAs(UnmanagedType.U4)] UInt32 chans, [MarshalAs(UnmanagedType.U4)] UInt32 flags, Single buffer, Single period);

		/// <summary>
		/// Returns true when the native result is nonzero. freq, chans and flags are cast to UInt32
		/// bits first.
		/// </summary>
		[return: MarshalAs(UnmanagedType.I1)]
		public bool Init(int device, int freq, int chans, int flags, float buffer, float period)
		{
			return _Init(pInner, device, (UInt32)freq, (UInt32)chans, (UInt32)flags, buffer, period) != 0;
		}

		~EasyWasapiHandler()
		{
			this.Dispose(false);
		}
		/// <summary>
		/// Deletion runs regardless of disposing.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			DeleteInner();
		}
		/// <summary>
		/// Suppressing finalization prevents a second clean-and-delete.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

/*
 * Controls a native stream-copy DSP object in BASS_NFX_DSP_StreamCopy_Plain, held by address in
 * pInner from construction until disposal. Properties forward to thiscall getter and setter
 * exports on that object. They cover the channel and priority the object is bound to, the copy
 * stream and its flags, device, latency and buffering, and a source and a target mixer stream. No
 * value is cached in managed memory. Besides Dispose, the only public method is ReSync. Signed
 * ints are cast bit for bit to and from native UInt32 values where the export is unsigned.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace BASS_NFX
{
	public class DSP_StreamCopy : IDisposable
	{
		/// <summary>
		/// Native object address, set by a constructor and zeroed by DeleteInner.
		/// </summary>
		[MarshalAs(UnmanagedType.SysInt)]
		private IntPtr pInner;

		/// <summary>
		/// Creation with a channel and priority. This overload binds by its managed name, so
		/// renaming it changes which export is looked up.
		/// </summary>
		[return: MarshalAs(UnmanagedType.SysInt)]
		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static IntPtr _NewEasyDSPStreamCopy(UInt32 channel, Int32 priority);
		/// <summary>
		/// EntryPoint keeps the parameterless overload bound to _NewEasyDSPStreamCopyEmpty,
		/// whatever its managed name.
		/// </summary>
		[return: MarshalAs(UnmanagedType.SysInt)]
		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", EntryPoint = "_NewEasyDSPStreamCopyEmpty", CallingConvention = CallingConvention.ThisCall)]
		extern private static IntPtr _NewEasyDSPStreamCopy();

		/// <summary>
		/// The channel is reinterpreted bit for bit as UInt32, so a negative
		/// int reaches native code as a large unsigned handle.
		/// </summary>
		public DSP_StreamCopy(int channel, int priority)
		{
			pInner = _NewEasyDSPStreamCopy((UInt32)channel, priority);
		}

		public DSP_StreamCopy()
		{
			pInner = _NewEasyDSPStreamCopy();
		}

		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _DeleteEasyDSPStreamCopy(IntPtr ptr);
		/// <summary>
		/// The delete export must receive the live address before pInner is set to zero. Reversing
		/// the two lines would pass zero instead.
		/// </summary>
		private void DeleteInner()
		{
			_DeleteEasyDSPStreamCopy(pInner);
			pInner = IntPtr.Zero;
		}

		/// <summary>
		/// Checks the pointer before calling native code, so a deleted instance reports false
		/// without a native call. Any nonzero native result counts as true.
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
		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _IsAssigned(IntPtr pInner);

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
		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetChannelHandle(IntPtr pInner);

		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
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
		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Int32 _GetPriority(IntPtr pInner);

		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetPriority(IntPtr pInner, Int32 value);

		/// <summary>
		/// Read-only handle: this class only queries it and declares no setter export.
		/// </summary>
		public int StreamCopy
		{
			get
			{
				return (int)_GetStreamCopy(pInner);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetStreamCopy(IntPtr pInner);

		/// <summary>
		/// Flags round-trip as raw bits. Setting -2147483648 sends 0x80000000 and reads back as the
		/// same int.
		/// </summary>
		public int StreamCopyFlags
		{
			get
			{
				return (int)_GetStreamCopyFlags(pInner);
			}

			set
			{
				_SetStreamCopyFlags(pInner, (UInt32)value);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetStreamCopyFlags(IntPtr pInner);

		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetStreamCopyFlags(IntPtr pInner, UInt32 value);

		/// <summary>
		/// The device number is cast unchecked, so -1 is sent as 4294967295.
		/// </summary>
		public int StreamCopyDevice
		{
			get
			{
				return (int)_GetStreamCopyDevice(pInner);
			}

			set
			{
				_SetStreamCopyDevice(pInner, (UInt32)value);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetStreamCopyDevice(IntPtr pInner);

		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetStreamCopyDevice(IntPtr pInner, UInt32 value);

		/// <summary>
		/// Latency is passed signed with no clamping, unlike most properties here, which cast to
		/// UInt32.
		/// </summary>
		public int OutputLatency
		{
			get
			{
				return _GetOutputLatency(pInner);
			}

			set
			{
				_SetOutputLatency(pInner, value);
			}
		}

		[return: MarshalAs(UnmanagedType.I4)]
		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Int32 _GetOutputLatency(IntPtr pInner);

		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetOutputLatency(IntPtr pInner, Int32 value);

		/// <summary>
		/// Sent as 1 or 0. Any nonzero native value reads back as true.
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
		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetOutputBuffered(IntPtr pInner);

		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetOutputBuffered(IntPtr pInner, [MarshalAs(UnmanagedType.U4)] Int32 value);

		/// <summary>
		/// SourceMixerStream and TargetMixerStream are plain handle slots on the native object.
		/// Setting one issues no other native call from this side.
		/// </summary>
		public int SourceMixerStream
		{
			get
			{
				return (int)_GetSourceMixerStream(pInner);
			}

			set
			{
				_SetSourceMixerStream(pInner, (UInt32)value);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetSourceMixerStream(IntPtr pInner);

		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetSourceMixerStream(IntPtr pInner, UInt32 value);

		public int TargetMixerStream
		{
			get
			{
				return (int)_GetTargetMixerStream(pInner);
			}

			set
			{
				_SetTargetMixerStream(pInner, (UInt32)value);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetTargetMixerStream(IntPtr pInner);

		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetTargetMixerStream(IntPtr pInner, UInt32 value);

		[DllImport("BASS_NFX_DSP_StreamCopy_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _ReSync(IntPtr pInner);
		/// <summary>
		/// Forwards straight to the native _ReSync, passing only the object address.
		/// </summary>
		public void ReSync()
		{
			_ReSync(pInner);
		}

		/// <summary>
		/// Runs only if the object was not disposed explicitly.
		/// </summary>
		~DSP_StreamCopy()
		{
			this.Dispose(false);
		}
		/// <summary>
		/// Deletion happens on both paths, since disposing is never checked.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			DeleteInner();
		}
		/// <summary>
		/// Delete first, then suppress finalization, so the native object is deleted once through
		/// this path.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

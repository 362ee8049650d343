/*
 * Owns a native resampler DSP object from BASS_NFX_DSP_Resampler_Plain through the pointer pInner.
 * Either constructor creates it, and Dispose or the finalizer releases it. Each property forwards
 * to thiscall exports that read or write a setting on that object, so settings live in native
 * memory and nothing is cached here. PushStream and ResampleStream only expose handles the native
 * object holds. TargetSamplerate, TargetNumChans, DirectEncoding and MixerBuffered are writable
 * settings.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace BASS_NFX
{
	public class DSP_Resampler : IDisposable
	{
		/// <summary>
		/// Pointer-sized address of the native resampler. It is cleared to zero by DeleteInner.
		/// </summary>
		[MarshalAs(UnmanagedType.SysInt)]
		private IntPtr pInner;

		[return: MarshalAs(UnmanagedType.SysInt)]
		[DllImport("BASS_NFX_DSP_Resampler_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static IntPtr _NewEasyResampler(UInt32 channel, Int32 priority);

		/// <summary>
		/// Both creation externs share one managed name, and a DLL export name is unique.
		/// EntryPoint therefore routes this parameterless overload to a separately named export.
		/// </summary>
		[return: MarshalAs(UnmanagedType.SysInt)]
		[DllImport("BASS_NFX_DSP_Resampler_Plain", EntryPoint = "_NewEasyResamplerEmpty", CallingConvention = CallingConvention.ThisCall)]
		extern private static IntPtr _NewEasyResampler();

		/// <summary>
		/// The channel is cast bit for bit; a negative channel becomes a large UInt32
		/// handle.
		/// </summary>
		public DSP_Resampler(int channel, int priority)
		{
			pInner = _NewEasyResampler((UInt32)channel, priority);
		}

		/// <summary>
		/// Creates the native object through the parameterless export, passing no channel or
		/// priority.
		/// </summary>
		public DSP_Resampler()
		{
			pInner = _NewEasyResampler();
		}

		[DllImport("BASS_NFX_DSP_Resampler_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _DeleteEasyDSPResampler(IntPtr ptr);
		/// <summary>
		/// The delete export receives the live address first. The field is cleared only afterwards,
		/// so IsAssigned returns false from then on.
		/// </summary>
		private void DeleteInner()
		{
			_DeleteEasyDSPResampler(pInner);
			pInner = IntPtr.Zero;
		}

		/// <summary>
		/// A zero pointer short-circuits to false before any native call. Otherwise a nonzero
		/// native answer counts as true.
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
		[DllImport("BASS_NFX_DSP_Resampler_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _IsAssigned(IntPtr pInner);

		/// <summary>
		/// Reads return the native UInt32 cast to int, so a handle at or above 0x80000000 appears
		/// negative. Writing it back restores the same bits.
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
		[DllImport("BASS_NFX_DSP_Resampler_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetChannelHandle(IntPtr pInner);

		[DllImport("BASS_NFX_DSP_Resampler_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetChannelHandle(IntPtr pInner, UInt32 value);

		/// <summary>
		/// Priority passes through as a signed Int32 both ways, so negative values reach native
		/// code unchanged.
		/// </summary>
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
		[DllImport("BASS_NFX_DSP_Resampler_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Int32 _GetPriority(IntPtr pInner);

		[DllImport("BASS_NFX_DSP_Resampler_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetPriority(IntPtr pInner, Int32 value);

		/// <summary>
		/// Read-only: no setter export is declared for this handle, nor for ResampleStream.
		/// </summary>
		public int PushStream
		{
			get
			{
				return (int)_GetPushStream(pInner);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_DSP_Resampler_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetPushStream(IntPtr pInner);

		public int ResampleStream
		{
			get
			{
				return (int)_GetResampleStream(pInner);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_DSP_Resampler_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetResampleStream(IntPtr pInner);

		/// <summary>
		/// A negative int written here reaches native code as a value above 2147483647. For
		/// example, -1 becomes 4294967295. TargetNumChans behaves the same way.
		/// </summary>
		public int TargetSamplerate
		{
			get
			{
				return (int)_GetTargetSamplerate(pInner);
			}

			set
			{
				_SetTargetSamplerate(pInner, (UInt32)value);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_DSP_Resampler_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetTargetSamplerate(IntPtr pInner);

		[DllImport("BASS_NFX_DSP_Resampler_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetTargetSamplerate(IntPtr pInner, UInt32 value);

		public int TargetNumChans
		{
			get
			{
				return (int)_GetTargetNumChans(pInner);
			}

			set
			{
				_SetTargetNumChans(pInner, (UInt32)value);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_DSP_Resampler_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetTargetNumChans(IntPtr pInner);

		[DllImport("BASS_NFX_DSP_Resampler_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetTargetNumChans(IntPtr pInner, UInt32 value);

		/// <summary>
		/// Written as 1 or 0, and read back as true for any nonzero native value. MixerBuffered
		/// uses the same scheme.
		/// </summary>
		public bool DirectEncoding
		{
			[return: MarshalAs(UnmanagedType.I1)]
			get
			{
				return _GetDirect(pInner) != 0;
			}

			set
			{
				_SetDirect(pInner, value ? 1 : 0);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_DSP_Resampler_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetDirect(IntPtr pInner);

		[DllImport("BASS_NFX_DSP_Resampler_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetDirect(IntPtr pInner, [MarshalAs(UnmanagedType.U4)] Int32 value);

		public bool MixerBuffered
		{
			[return: MarshalAs(UnmanagedType.I1)]
			get
			{
				return _GetMixerBuffered(pInner) != 0;
			}

			set
			{
				_SetMixerBuffered(pInner, value ? 1 : 0);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_DSP_Resampler_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetMixerBuffered(IntPtr pInner);

		[DllImport("BASS_NFX_DSP_Resampler_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetMixerBuffered(IntPtr pInner, [MarshalAs(UnmanagedType.U4)] Int32 value);

		/// <summary>
		/// Reached only when Dispose() was not called first.
		/// </summary>
		~DSP_Resampler()
		{
			this.Dispose(false);
		}
		/// <summary>
		/// Deletes the native object whatever the value of disposing.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			DeleteInner();
		}
		/// <summary>
		/// Suppressing finalization after the delete keeps the finalizer from deleting the same
		/// object again.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

/*
 * Drives a native recording object in BASS_NFX_Plain and layers managed volume and pan handling on
 * top. Volume, Pan and the channel count given to Start are kept in fields. SetVolume turns them
 * into separate left and right levels and pushes both to native code. The constructor only
 * initialises those fields, so no level reaches the native object until Volume or Pan changes or
 * Start is called. The remaining members forward directly to exports.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace BASS_NFX
{
	public class EasyRecording : IDisposable
	{
		[MarshalAs(UnmanagedType.SysInt)]
		private IntPtr pInner;

		[return: MarshalAs(UnmanagedType.SysInt)]
		[DllImport("BASS_NFX_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static IntPtr _NewEasyRecording();

		public EasyRecording()
		{
			pInner = _NewEasyRecording();
			// Defaults are mono, full volume and centred pan. These stay managed-only until
			// SetVolume runs.
			_numchans = 1;
			_volume = 1.0f;
			_pan = 0.0f;
		}

		[DllImport("BASS_NFX_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _DeleteEasyRecording(IntPtr ptr);
		private void DeleteInner()
		{
			_DeleteEasyRecording(pInner);
			pInner = IntPtr.Zero;
		}

		/// <summary>
		/// RecordHandle, InputChannel and OutputChannel are read-only views of native handles, cast
		/// from UInt32, so a top-bit handle reads negative.
		/// </summary>
		public int RecordHandle
		{
			get
			{
				return (int)_GetHandle(pInner);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetHandle(IntPtr pInner);

		public int InputChannel
		{
			get
			{
				return (int)_GetInputChannel(pInner);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetInputChannel(IntPtr pInner);

		public int OutputChannel
		{
			get
			{
				return (int)_GetOutputChannel(pInner);
			}
		}

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetOutputChannel(IntPtr pInner);

		[DllImport("BASS_NFX_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _ClearRecordingBuffer(IntPtr pInner);
		public void ClearRecordingBuffer()
		{
			_ClearRecordingBuffer(pInner);
		}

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
		[DllImport("BASS_NFX_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _GetBypassFullDuplex(IntPtr pInner);

		[DllImport("BASS_NFX_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetBypassFullDuplex(IntPtr pInner, [MarshalAs(UnmanagedType.U4)] Int32 value);

		/// <summary>
		/// Managed copies of the channel count, volume and pan. The native side only ever receives
		/// the derived left and right levels.
		/// </summary>
		private int _numchans;
		private float _volume;
		private float _pan;

		/// <summary>
		/// Pan attenuates only the opposite side. With volume 0.8 and pan -0.5, left stays 0.8 and
		/// right is (-0.5+1)×0.8 = 0.4. With pan 0.25, left is 0.75×0.8 = 0.6 and right stays 0.8.
		/// With one channel, both sides get the plain volume and pan is ignored.
		/// </summary>
		private void SetVolume()
		{
			float volL, volR;

			volL = volR = _volume;
			if (_numchans > 1)
			{
				if (_pan < 0.0)
				{
					volR = (float)((_pan + 1.0) * _volume);
				}
				else if (_pan > 0.0)
				{
					volL = (float)((1.0 - _pan) * _volume);
				}
			}

			_SetVolL(pInner, volL);
			_SetVolR(pInner, volR);
		}

		public float Volume
		{
			get
			{
				return _volume;
			}

			set
			{
				// An equal value skips the native call. A negative volume is clamped to 0, and
				// there is no upper limit.
				if (_volume != value)
				{
					if (value < 0)
						_volume = 0;
					else
						_volume = value;

					SetVolume();
				}
			}
		}

		public float Pan
		{
			get
			{
				return _pan;
			}

			set
			{
				// Pan is clamped to -1..1, so 3 becomes 1, which drives the left level to 0.
				if (_pan != value)
				{
					if (value < -1)
						_pan = -1;
					else if (value > 1)
						_pan = 1;
					else
						_pan = value;

					SetVolume();
				}
			}
		}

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

		[DllImport("BASS_NFX_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetVolL(IntPtr pInner, float value);

		[DllImport("BASS_NFX_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetVolR(IntPtr pInner, float value);

		[return: MarshalAs(UnmanagedType.I4)]
		[DllImport("BASS_NFX_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Int32 _GetSamplesNeeded(IntPtr pInner);

		[DllImport("BASS_NFX_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _SetSamplesNeeded(IntPtr pInner, Int32 value);

		[return: MarshalAs(UnmanagedType.U4)]
		[DllImport("BASS_NFX_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static UInt32 _CreateFullDuplexOutputStream(IntPtr pInner, [MarshalAs(UnmanagedType.U4)] UInt32 freq, [MarshalAs(UnmanagedType.U4)] UInt32 chans, [MarshalAs(UnmanagedType.U4)] UInt32 flags, [MarshalAs(UnmanagedType.U4)] Int32 buffered);

		/// <summary>
		/// buffered is sent as 1 or 0. The native UInt32 handle is returned cast to int.
		/// </summary>
		public int CreateFullDuplexOutputStream(int freq, int chans, int flags, [MarshalAs(UnmanagedType.I1)] bool buffered)
		{
			return (int)_CreateFullDuplexOutputStream(pInner, (UInt32)freq, (UInt32)chans, (UInt32)flags, buffered ? 1 : 0);
		}

		[DllImport("BASS_NFX_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _RemoveFullDuplexOutputStream(IntPtr pInner);
		public void RemoveFullDuplexOutputStream()
		{
			_RemoveFullDuplexOutputStream(pInner);
		}

		[DllImport("BASS_NFX_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _Start(IntPtr pInner, [MarshalAs(UnmanagedType.U4)] UInt32 freq, [MarshalAs(UnmanagedType.U4)] UInt32 chans, [MarshalAs(UnmanagedType.U4)] UInt32 flags, [MarshalAs(UnmanagedType.U4)] UInt32 period, [MarshalAs(UnmanagedType.U4)] Int32 decoding, [MarshalAs(UnmanagedType.U4)] Int32 useinput);
		public void Start(int freq, int chans, int flags, int period, [MarshalAs(UnmanagedType.I1)] bool decoding, [MarshalAs(UnmanagedType.I1)] bool useInput)
		{
			// The channel count is stored and the levels recomputed before _Start, so pan takes
			// effect only when chans is greater than 1.
			_numchans = chans;
			SetVolume();

			_Start(pInner, (UInt32)freq, (UInt32)chans, (UInt32)flags, (UInt32)period, decoding ? 1 : 0, useInput ? 1 : 0);
		}

		[DllImport("BASS_NFX_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _Stop(IntPtr pInner);
		public void Stop()
		{
			_Stop(pInner);
		}

		~EasyRecording()
		{
			this.Dispose(false);
		}
		/// <summary>
		/// Deletes the native object without checking disposing.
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

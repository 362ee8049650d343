/*
 * Wraps a native BPM helper from BASS_NFX_BPM_Plain. The constructor creates it, and CallbackSet
 * passes a channel handle, period, minMaxBPM value and flags to its _Create export, reporting any
 * nonzero result as success. BPM reads the current value as a float, and Dispose or the finalizer
 * deletes the native object.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace BASS_NFX
{
	public class EasyBPMProc : IDisposable
	{
		[MarshalAs(UnmanagedType.SysInt)]
		private IntPtr pInner;

		[return: MarshalAs(UnmanagedType.SysUInt)]
		[DllImport("BASS_NFX_BPM_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static IntPtr _NewEasyBPM();

		public EasyBPMProc()
		{
			pInner = _NewEasyBPM();
		}

		[DllImport("BASS_NFX_BPM_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _DeleteEasyBPM(IntPtr ptr);
		private void DeleteInner()
		{
			_DeleteEasyBPM(pInner);
			pInner = IntPtr.Zero;
		}

		public float BPM
		{
			get
			{
				return _GetBPM(pInner);
			}
		}

		[return: MarshalAs(UnmanagedType.R4)]
		[DllImport("BASS_NFX_BPM_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Single _GetBPM(IntPtr pInner);

		[return: MarshalAs(UnmanagedType.I4)]
		[DllImport("BASS_NFX_BPM_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Int32 _Create(IntPtr pInner, [MarshalAs(UnmanagedType.U4)] UInt32 handle, [MarshalAs(UnmanagedType.R8)] Double period, [MarshalAs(UnmanagedType.U4)] UInt32 minMaxBPM, [MarshalAs(UnmanagedType.U4)] UInt32 flags);
		/// <summary>
		/// handle, minMaxBPM and flags are reinterpreted as UInt32 bits, so -1 crosses as
		/// 4294967295. period crosses as a double.
		/// </summary>
		[return: MarshalAs(UnmanagedType.I1)]
		public bool CallbackSet(int handle, double period, int minMaxBPM, int flags)
		{
			return _Create(pInner, (UInt32)handle, period, (UInt32)minMaxBPM, (UInt32)flags) != 0;
		}

		~EasyBPMProc()
		{
			this.Dispose(false);
		}
		/// <summary>
		/// Deletes the native object whether disposing is true or false.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			DeleteInner();
		}
		/// <summary>
		/// Finalization is suppressed after the delete so it does not repeat.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}

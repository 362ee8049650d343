/*
 * Wraps a native beat helper in BASS_NFX_Beat_Plain. CallbackSet attaches it to a channel handle
 * and CallbackRemove detaches it. GetBeatsCount and GetBeat read values back by count and index,
 * each forwarded directly to a native export. On disposal the native clean-up export runs before
 * the delete export, and the pointer is then cleared.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace BASS_NFX
{
	public class EasyBeatProc : IDisposable
	{
		[MarshalAs(UnmanagedType.SysInt)]
		private IntPtr pInner;

		[return: MarshalAs(UnmanagedType.SysUInt)]
		[DllImport("BASS_NFX_Beat_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static IntPtr _NewEasyBeat();

		public EasyBeatProc()
		{
			pInner = _NewEasyBeat();
		}

		[DllImport("BASS_NFX_Beat_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _CleanEasyBeat(IntPtr ptr);

		[DllImport("BASS_NFX_Beat_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static void _DeleteEasyBeat(IntPtr ptr);
		/// <summary>
		/// Both native calls need the live address, so pInner is cleared only after the delete.
		/// </summary>
		private void DeleteInner()
		{
			_CleanEasyBeat(pInner);
			_DeleteEasyBeat(pInner);
			pInner = IntPtr.Zero;
		}

		[return: MarshalAs(UnmanagedType.I4)]
		[DllImport("BASS_NFX_Beat_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Int32 _GetBeatsCount(IntPtr pInner);
		public int GetBeatsCount()
		{
			return _GetBeatsCount(pInner);
		}

		[return: MarshalAs(UnmanagedType.R8)]
		[DllImport("BASS_NFX_Beat_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Double _GetBeat(IntPtr pInner, [MarshalAs(UnmanagedType.I4)] Int32 idx);
		/// <summary>
		/// idx is passed unchanged and is not checked against GetBeatsCount on this side.
		/// </summary>
		public double GetBeat(int idx)
		{
			return _GetBeat(pInner, idx);
		}

		[return: MarshalAs(UnmanagedType.I4)]
		[DllImport("BASS_NFX_Beat_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Int32 _Create(IntPtr pInner, [MarshalAs(UnmanagedType.U4)] UInt32 handle);
		/// <summary>
		/// handle is cast to UInt32 bits, and a nonzero native result means true. CallbackRemove
		/// follows the same rule.
		/// </summary>
		[return: MarshalAs(UnmanagedType.I1)]
		public bool CallbackSet(int handle)
		{
			return _Create(pInner, (UInt32)handle) != 0;
		}

		[return: MarshalAs(UnmanagedType.I4)]
		[DllImport("BASS_NFX_Beat_Plain", CallingConvention = CallingConvention.ThisCall)]
		extern private static Int32 _Remove(IntPtr pInner, [MarshalAs(UnmanagedType.U4)] UInt32 handle);
		[return: MarshalAs(UnmanagedType.I1)]
		public bool CallbackRemove(int handle)
		{
			return _Remove(pInner, (UInt32)handle) != 0;
		}

		~EasyBeatProc()
		{
			this.Dispose(false);
		}
		/// <summary>
		/// Runs DeleteInner on both the explicit and the finalizer path.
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

using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using System.IO;

namespace RalleRix
{
	/// <summary>
	/// Static wrapper around Debug and Trace; the Write and WriteLine members send text to the
	/// console, not to trace listeners.
	/// </summary>
	public sealed class DebugHelper
	{
		public static string LogFileName = "";

		/// <summary>
		/// Call once at startup, before any output; the log listener and both exception handlers
		/// are attached here, and calling again adds them twice.
		/// </summary>
		public static void DebugInitialize()
		{
			AutoFlush = true;
			Debug.AutoFlush = true;
			// The log file sits next to the executable with a .log extension. With TRACE undefined
			// this call is removed, so no log file is attached.
			LogOutput(Path.ChangeExtension(Application.ExecutablePath, ".log"));

			//We need this eventhandler because we won't be able
			//to catch winForm exceptions if we don't add an event handler.
			Application.ThreadException += new ThreadExceptionEventHandler(DebugExceptionHandler);			
			//This event handler logs exceptions that are not handled anywhere else.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(DebugExceptionHandler);			
		}

		//This exception handler is the main one responsible for handling(logging) all exceptions that
		//are thrown from the Application.
		public static void DebugExceptionHandler(object sender, UnhandledExceptionEventArgs args)
		{
			// ExceptionObject may be something other than an Exception, in which case this cast
			// throws inside the handler.
			System.Exception e = (System.Exception)args.ExceptionObject;
			Trace.WriteLine("Unhandled Exception = " + e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine);
		}

		//Adding this EventHandler ensures that application exceptions(WinForm) will 
		//be logged.
		public static void DebugExceptionHandler(object sender, ThreadExceptionEventArgs args)
		{
			System.Exception e = args.Exception;
			Trace.WriteLine("Unhandled Exception = " + e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine);
		}

		//For catching ad logging exceptions wherever we catch an exception and if we do not 
		//rethrow the exception we can still log it into the file.
		public static void DebugExceptionHandler(Object sender, System.Exception e)
		{
			Trace.WriteLine("Unhandled Exception = " + e.Message + Environment.NewLine + e.StackTrace + Environment.NewLine);
		}

		/// <summary>
		/// Removed at compile time without TRACE, so LogFileName then keeps its empty value.
		/// </summary>
		[Conditional("TRACE")]
		public static void LogOutput(string logFile)
		{
			LogFileName = logFile;
			// The listener is added to Debug.Listeners, which shares its collection with Trace, so
			// Trace.WriteLine in the handlers reaches the file.
			Debug.Listeners.Add(new TextWriterTraceListener(logFile));
		}

#region Debug-Methods
		public static bool AutoFlush { get => Debug.AutoFlush; set => Debug.AutoFlush = value; }

		public static int IndentLevel { get => Debug.IndentLevel; set => Debug.IndentLevel = value; }

		public static int IndentSize { get => Debug.IndentSize; set => Debug.IndentSize = value; }

		public static TraceListenerCollection Listeners => Trace.Listeners;

		[Conditional("DEBUG")]
		public static void Break() => Debugger.Break();

		[Conditional("TRACE")]
		public static void Assert(bool b) => Trace.Assert(b);

		[Conditional("TRACE")]
		public static void Assert(bool b, string s) => Trace.Assert(b, s);

		[Conditional("TRACE")]
		public static void Assert(bool b, string s1, string s2) => Trace.Assert(b, s1, s2);

		[Conditional("TRACE")]
		public static void Fail(string s) => Trace.Fail(s);

		[Conditional("TRACE")]
		public static void Fail(string s1, string s2) => Trace.Fail(s1, s2);

		[Conditional("DEBUG")]
		public static void Close() => Trace.Close();

		/// <summary>
		/// Flush, Indent and Unindent do nothing; IndentLevel and IndentSize are the only
		/// indentation controls.
		/// </summary>
		[Conditional("DEBUG")]
		public static void Flush() { }

		[Conditional("DEBUG")]
		public static void Indent() { }

		[Conditional("DEBUG")]
		public static void Unindent() { }

		[Conditional("DEBUG")]
		public static void Write(object obj) => Console.Write(obj);

		[Conditional("DEBUG")]
		public static void Write(string s) => Console.Write(s);

		/// <summary>
		/// The obj argument is ignored and only the string is written; the same holds for the other
		/// (object, string) overloads.
		/// </summary>
		[Conditional("DEBUG")]
		public static void Write(Object obj, string s) => Console.Write(s);

		/// <summary>
		/// s1 is the message and s2 its category, written as "category: message".
		/// </summary>
		[Conditional("DEBUG")]
		public static void Write(string s1, string s2) => Console.Write(s2 + ": " + s1);

		[Conditional("DEBUG")]
		public static void WriteIf(bool b, object obj)
		{
			if (b)
				Console.Write(obj);
		}

		[Conditional("DEBUG")]
		public static void WriteIf(bool b, string s)
		{
			if (b)
				Console.Write(s);
		}

		[Conditional("DEBUG")]
		public static void WriteIf(bool b, object obj, string s)
		{
			if (b)
				Console.Write(s);
		}

		[Conditional("DEBUG")]
		public static void WriteIf(bool b, string s1, string s2)
		{
			if (b)
				Console.Write(s2 + ": " + s1);
		}

		[Conditional("DEBUG")]
		public static void WriteLine(object obj) => Console.WriteLine(obj);

		[Conditional("DEBUG")]
		public static void WriteLine(string s) => Console.WriteLine(s);

		[Conditional("DEBUG")]
		public static void WriteLine(object obj, string s) => Console.WriteLine(s);

		[Conditional("DEBUG")]
		public static void WriteLine(string s1, string s2) => Console.WriteLine(s2 + ": " + s1);

		[Conditional("DEBUG")]
		public static void WriteLineIf(bool b, object obj)
		{
			if (b)
				Console.WriteLine(obj);
		}

		[Conditional("DEBUG")]
		public static void WriteLineIf(bool b, string s)
		{
			if (b)
				Console.WriteLine(s);
		}

		[Conditional("DEBUG")]
		public static void WriteLineIf(bool b, object obj, string s)
		{
			if (b)
				Console.WriteLine(s);
		}

		[Conditional("DEBUG")]
		public static void WriteLineIf(bool b, string s1, string s2)
		{
			if (b)
				Console.WriteLine(s2 + ": " + s1);
		}
#endregion
	}
}

/*
 * Builds plain-text diagnostic reports and shows them in a message box. ShowDialog passes the
 * exception to ExceptionToMore, which calls ExceptionToString. That method recurses into inner
 * exceptions and, for each level, appends SysInfoToString(false) (time, machine, IP, user, domain
 * and assembly details) and the exception's own trace from EnhancedStackTrace. ShowDialogInternal
 * then maps the default-button and icon choices onto MessageBox.Show. The static
 * _objParentAssembly is filled on first use by ParentAssembly and reused by every later report.
 * Most value reads sit in their own try block, so a failed lookup puts a message or fallback into
 * the report instead of aborting it.
 */
using Microsoft.Win32; 
using System;
using System.Reflection;
using System.Security.Principal;
using System.Windows.Forms;
using System.Net;
using System.Diagnostics;
using System.Text;
using System.IO;

namespace ObroVik.RegAddin 
{
	// base ExceptionManager class
	/// <summary>
	/// The base exception management class.
	/// </summary>
	internal class ADXExceptionManager
	{		
		private const string _strDefaultMore = "No further information is available. If the problem persists, contact support of Northwind Co. via the following email: support@northwind.example";

		#region SysInfo Methods

		private static string _strExceptionType;

		/// <summary>
		/// Cached by ParentAssembly on first use; because it is static, the first lookup fixes the
		/// assembly that every later report in this AppDomain describes.
		/// </summary>
		private static Assembly _objParentAssembly;

		/// <summary>
		/// ADXExceptionManager constructor
		/// </summary>
		public ADXExceptionManager()
		{
		}

		/// <summary>
		/// Resolves this machine's own host name through DNS and reports the first address in the
		/// list. Any exception, including an empty address list, yields the loopback text, so the
		/// report line always gets a value.
		/// </summary>
		private static string GetCurrentIP()
		{
			try 
			{
				return Dns.GetHostEntry(Dns.GetHostName()).AddressList[0].ToString();
			} 
			catch 
			{
				return "127.0.0.1"; 
			}
		}

		/// <summary>
		/// Returns the account name of the current Windows token; on failure it returns an empty
		/// string, which UserIdentity reads as the cue to try the environment values instead.
		/// </summary>
		private static String CurrentWindowsIdentity()
		{
			try 
			{
				return System.Security.Principal.WindowsIdentity.GetCurrent().Name; 
			} 
			catch 
			{
				return String.Empty;
			}
		}
        
		/// <summary>
		/// Joins domain and user name from Environment with a backslash; a failure gives an empty
		/// string, so the Current User line can end up empty when both sources fail.
		/// </summary>
		private static String CurrentEnvironmentIdentity()
		{
			try 
			{
				return (Environment.UserDomainName + "\\" + Environment.UserName);
			}
			catch 
			{
				return String.Empty;
			}
		}
        
		private static String UserIdentity()
		{
			String strUserIdentity = CurrentWindowsIdentity();

			if (strUserIdentity == String.Empty)
				strUserIdentity = CurrentEnvironmentIdentity();

			return strUserIdentity; 
		}

		/// <summary>
		/// Lazily picks the assembly that reports describe: the entry assembly when there is one,
		/// otherwise the one GetCallingAssembly returns. GetEntryAssembly returns null in an
		/// AppDomain that no executable started, such as the one AssemblyRegistrationRunner
		/// creates, so the fallback is needed there.
		/// </summary>
		private static Assembly ParentAssembly()
		{
			if (_objParentAssembly == null)
			{
				if (Assembly.GetEntryAssembly() == null)
					_objParentAssembly = Assembly.GetCallingAssembly();
				else
					_objParentAssembly = Assembly.GetEntryAssembly();
			}

			return _objParentAssembly;
		}

		/// <summary>
		/// Reads the last-write time of the assembly's file as the build-date fallback; if the
		/// lookup throws, DateTime.MaxValue is returned so the caller still gets a value.
		/// </summary>
		private static DateTime AssemblyFileTime(Assembly objAssembly)
		{
			try 
			{
				return File.GetLastWriteTime(objAssembly.Location);
			} 
			catch 
			{
				return DateTime.MaxValue;
			}
		}
	
		/// <summary>
		/// When blnForceFileDate is false, derives a build date from the version: Build counts days
		/// after the base date and Revision counts two-second units after midnight, the scheme of
		/// auto-incremented 1.0.* versions. Example: version 1.0.2500.18000 gives the base plus
		/// 2500 days plus 36000 seconds, which is 10:00 on that day, and one more hour while
		/// daylight saving is in effect.
		/// </summary>
		private static DateTime AssemblyBuildDate(Assembly objAssembly, bool blnForceFileDate)
		{
			DateTime objBuildDate;
			Version objVersion = objAssembly.GetName().Version;
		
			if (blnForceFileDate) 
			{
				objBuildDate = AssemblyFileTime(objAssembly);
			} 
			else 
			{
				// Parsed with the current culture; month-first and day-first cultures both read
				// this text as the same day.
				objBuildDate = DateTime.Parse("01/01/2000");
				objBuildDate = objBuildDate.AddDays(objVersion.Build);
				objBuildDate = objBuildDate.AddSeconds(objVersion.Revision * 2);
			
				// Daylight saving is tested for the current moment, not for the build date.
				if (TimeZone.IsDaylightSavingTime(DateTime.Now, TimeZone.CurrentTimeZone.GetDaylightChanges(DateTime.Now.Year)))
					objBuildDate = objBuildDate.AddHours(1);

				if (objBuildDate > DateTime.Now | objVersion.Build < 730 | objVersion.Revision == 0)
					objBuildDate = AssemblyFileTime(objAssembly);
			}
                
			return objBuildDate;
		}

		/// <summary>
		/// Formats one frame as two lines. The first is an indented Namespace.Type.Method(name As
		/// TypeName, ...) signature that uses short type names; the second is a location line. The
		/// parameter counter only serves to put a comma before every parameter after the first.
		/// </summary>
		private static string StackFrameToString(StackFrame sf)
		{
			StringBuilder sb = new StringBuilder();
			int intParam = 0;

			// builds method signature
			MemberInfo mi = sf.GetMethod();
			sb.Append("   ");
			sb.Append(mi.DeclaringType.Namespace);
			sb.Append(".");
			sb.Append(mi.DeclaringType.Name);
			sb.Append(".");
			sb.Append(mi.Name);

			// build method params
			ParameterInfo[] objParameters = sf.GetMethod().GetParameters();
			sb.Append("(");
			intParam = 0;

			foreach (ParameterInfo objParameter in objParameters)
			{
				intParam += 1;

				if (intParam > 1)
				{
					sb.Append(", ");
				}

				sb.Append(objParameter.Name);
				sb.Append(" As ");
				sb.Append(objParameter.ParameterType.Name);
			}

			sb.Append(")");
			sb.Append(Environment.NewLine);

			// if source code is available, append location info
			sb.Append("       ");
			// Without source file information for the frame, the location names the file from
			// ParentAssembly's CodeBase and prints an offset in decimal and hex. It is tagged IL
			// when the IL offset is known and otherwise shows the native offset tagged JIT.
			if (sf.GetFileName() == null || sf.GetFileName().Length == 0)
			{
				sb.Append(Path.GetFileName(ParentAssembly().CodeBase));
				sb.Append(": N ");

				// native code offset is always available
				if (sf.GetILOffset() != StackFrame.OFFSET_UNKNOWN)
				{
					sb.Append(string.Format("{0:#0000} (0x{0:X0000})", sf.GetILOffset()));
					sb.Append(" IL ");
				}
				else
				{
					sb.Append(string.Format("{0:#00000} (0x{0:X0000})", sf.GetNativeOffset()));
					sb.Append(" JIT ");
				}
			}
			else
			{
				// With source information, the line shows the file name, the line number padded to
				// at least four digits, the column padded to at least two, and the IL offset when
				// it is known.
				sb.Append(Path.GetFileName(sf.GetFileName()));
				sb.Append(": line ");
				sb.Append(string.Format("{0:#0000}", sf.GetFileLineNumber()));
				sb.Append(", col ");
				sb.Append(string.Format("{0:#00}", sf.GetFileColumnNumber()));

				// native code offset might be unavailable
				if (sf.GetILOffset() != StackFrame.OFFSET_UNKNOWN)
				{
					sb.Append(", IL ");
					sb.Append(string.Format("{0:#0000} (0x{0:X0000})", sf.GetILOffset()));
				}
			}

			// line feed
			sb.Append(Environment.NewLine);

			// return it as a string
			return sb.ToString();
		}
 
		/// <summary>
		/// Writes a header, then every frame of the given trace, skipping any frame whose declaring
		/// type name contains strSkipClassName, compared case-insensitively. Example: with
		/// "ExceptionManager", frames in ADXExceptionManager are dropped because that type name
		/// contains the text.
		/// </summary>
		private static string EnhancedStackTrace(StackTrace objStackTrace, string strSkipClassName)
		{
			int intStackFrame;
			StringBuilder sb = new StringBuilder();
			sb.Append(Environment.NewLine);
			sb.Append("---- Stack Trace ----");
			sb.Append(Environment.NewLine);

			for (intStackFrame = 0; intStackFrame < objStackTrace.FrameCount; intStackFrame++)
			{
				StackFrame sf = objStackTrace.GetFrame(intStackFrame);
				MemberInfo mi = sf.GetMethod();

				// The empty-string test is required: a case-insensitive IndexOf of an empty string
				// returns 0, so without it every frame would be skipped.
				if ((strSkipClassName != string.Empty) && (Globals.IndexOfADXString(mi.DeclaringType.Name, strSkipClassName) > -1))
					continue;
				else
					sb.Append(StackFrameToString(sf));
			}

			sb.Append(Environment.NewLine);
			return sb.ToString();
		}

		/// <summary>
		/// Uses the exception's own trace with file information and no filtering, so it lists the
		/// frames between the throw and the catch.
		/// </summary>
		private static string EnhancedStackTrace(Exception objException)
		{
			StackTrace objStackTrace = new StackTrace(objException, true);
			return EnhancedStackTrace(objStackTrace, string.Empty);
		}

		/// <summary>
		/// Captures the current call stack and drops this class's own frames, so the trace starts
		/// at the code that asked for the report.
		/// </summary>
		private static string EnhancedStackTrace()
		{
			StackTrace objStackTrace = new StackTrace(true);
			return EnhancedStackTrace(objStackTrace, "ExceptionManager");
		}

		/// <summary>
		/// Produces a detailed system information including the stack trace.
		/// </summary>
		/// <param name="blnIncludeStackTrace">Defines whether a stack trace should be included in the output.</param>
		/// <returns>A non-localizable string.</returns>
		public static string SysInfoToString(bool blnIncludeStackTrace)
		{
			// Each line is a label padded to a common width followed by its value. A value whose
			// lookup can throw is read in its own try block, so the exception message takes that
			// value's place and the rest of the report is still built.
			StringBuilder sbReport = new StringBuilder(); 

			sbReport.Append("Date and Time:         ");
			sbReport.Append(DateTime.Now);
			sbReport.Append(Environment.NewLine);
			sbReport.Append("Machine Name:          ");
			
			try 
			{
				sbReport.Append(Environment.MachineName);
			} 
			catch (System.Exception objException) 
			{
				sbReport.Append(objException.Message);
			}
			
			sbReport.Append(Environment.NewLine);
			sbReport.Append("IP Address:            ");
			// GetCurrentIP and UserIdentity handle their own failures, so they need no try block
			// here.
			sbReport.Append(GetCurrentIP());
			sbReport.Append(Environment.NewLine);
			sbReport.Append("Current User:          ");    
			sbReport.Append (UserIdentity());    
			sbReport.Append(Environment.NewLine);
			sbReport.Append(Environment.NewLine);
        
			sbReport.Append("Application Domain:    ");
			
			try 
			{
				sbReport.Append(AppDomain.CurrentDomain.FriendlyName);
			} 
			catch (System.Exception objException) 
			{
				sbReport.Append(objException.Message);
			}
			
			sbReport.Append(Environment.NewLine);
			sbReport.Append("Assembly Codebase:     ");
			
			try 
			{
				// CodeBase, FullName, Version and build date all come from ParentAssembly, so they
				// describe the cached parent assembly, not necessarily the assembly that threw.
				sbReport.Append(ParentAssembly().CodeBase);
			} 
			catch (System.Exception objException) 
			{
				sbReport.Append(objException.Message);
			}
			
			sbReport.Append(Environment.NewLine);
			sbReport.Append("Assembly Full Name:    ");
			
			try 
			{
				sbReport.Append (ParentAssembly().FullName);
			} 
			catch (System.Exception objException) 
			{
				sbReport.Append(objException.Message);
			}
			
			sbReport.Append(Environment.NewLine);
			sbReport.Append("Assembly Version:      ");
			
			try 
			{
				sbReport.Append(ParentAssembly().GetName().Version.ToString());
			} 
			catch (System.Exception objException) 
			{
				sbReport.Append(objException.Message);
			}
			
			sbReport.Append(Environment.NewLine);
			sbReport.Append("Assembly Build Date:   ");
			
			try 
			{
				// Passing false asks for the version-derived date, which itself falls back to the
				// file time.
				sbReport.Append(AssemblyBuildDate(ParentAssembly(), false).ToString());
			} 
			catch (System.Exception objException) 
			{
				sbReport.Append(objException.Message);
			}
			
			sbReport.Append(Environment.NewLine);
			sbReport.Append(Environment.NewLine);

			// ExceptionToString passes false because it appends the exception's own trace instead.
			if (blnIncludeStackTrace) 
			{
				// stack trace

				sbReport.Append(EnhancedStackTrace());
			}

			return sbReport.ToString();
		}
		#endregion

		#region Exception Processing methods

		private static string GetDefaultMore(string strMoreDetails)
		{						
			if (strMoreDetails == string.Empty) 
			{
				StringBuilder sbDetails = new StringBuilder(); 

				sbDetails.Append(_strDefaultMore);
				sbDetails.Append(Environment.NewLine);
				sbDetails.Append(Environment.NewLine);
				sbDetails.Append ("Basic technical information follows: " + Environment.NewLine);
				sbDetails.Append ("---" + Environment.NewLine);
				sbDetails.Append(SysInfoToString(true));
			        
				return sbDetails.ToString();
			}
			else 
				return strMoreDetails;
		}

		/// <summary>
		/// Recurses into InnerException first, so the innermost exception is printed at the top.
		/// Example: A wrapping B wrapping C prints C's block, then "(Outer Exception)" and B's
		/// block, then "(Outer Exception)" and A's block, each with its own system-information
		/// header.
		/// </summary>
		private static string ExceptionToString(Exception objException)
		{    
			StringBuilder sbReport = new StringBuilder();
			if (objException.InnerException != null) 
			{
				sbReport.Append("(Inner Exception)");
				sbReport.Append(Environment.NewLine);
				sbReport.Append(ExceptionToString(objException.InnerException));
				sbReport.Append(Environment.NewLine);
				sbReport.Append("(Outer Exception)");
				sbReport.Append(Environment.NewLine);
			}
			sbReport.Append(SysInfoToString(false));
			sbReport.Append("Exception Source:      ");
			
			try 
			{
				sbReport.Append(objException.Source);
			} 
			catch (System.Exception objException2) 
			{
				sbReport.Append(objException2.Message);
			}
			
			sbReport.Append(Environment.NewLine);
			sbReport.Append("Exception Type:        ");
			
			try 
			{
				sbReport.Append(objException.GetType().FullName);
			} 
			catch (System.Exception objException2) 
			{
				sbReport.Append(objException2.Message);
			}
			
			sbReport.Append(Environment.NewLine);
			sbReport.Append("Exception Message:     ");
			
			try 
			{
				sbReport.Append(objException.Message);
			} 
			catch (System.Exception objException2) 
			{
				sbReport.Append(objException2.Message);
			}
			
			sbReport.Append(Environment.NewLine);
			sbReport.Append("Exception Target Site: ");
			
			try 
			{
				// TargetSite is null for an exception that was created but never thrown; the
				// resulting NullReferenceException message is then written in place of the method
				// name.
				sbReport.Append(objException.TargetSite.Name);
			} 
			catch (System.Exception objException2) 
			{
				sbReport.Append(objException2.Message);
			}
			
			sbReport.Append(Environment.NewLine);
			
			try 
			{
				sbReport.Append(EnhancedStackTrace(objException));
			} 
			catch (System.Exception objException2) 
			{ 
				sbReport.Append(objException2.Message); 
			}
			
			sbReport.Append(Environment.NewLine);

			return sbReport.ToString(); 
		}

		/// <summary>
		/// Puts a header in front of the exception-chain report; ShowDialog uses the result as the
		/// message box's detail text.
		/// </summary>
		private static string ExceptionToMore(Exception objException)
		{
			StringBuilder sbDetails = new StringBuilder();

			sbDetails.Append ("Detailed technical information follows: " + Environment.NewLine);
			sbDetails.Append ("---" + Environment.NewLine);
			sbDetails.Append(ExceptionToString(objException));

			return sbDetails.ToString();    
		}

		private static void ProcessStrings(ref string strWhatHappened, ref string strHowUserAffected, ref string strMoreDetails)		
		{
		}

		#endregion

		#region ShowDialog methods

		/// <summary>
		/// The message body is strWhatHappened, a newline and carriage return, then strMoreDetails;
		/// strWhereHappened becomes the caption.
		/// </summary>
		private static DialogResult ShowDialogInternal(string source, string strWhatHappened, string strWhereHappened, string strMoreDetails, 
			                                          MessageBoxButtons buttons, MessageBoxIcon icon, 
			                                          UserErrorDefaultButton defaultButton)	
		{
			DialogResult objResult = DialogResult.None;

			ProcessStrings(ref strWhatHappened, ref strWhereHappened, ref strMoreDetails);

			MessageBoxDefaultButton objDefaultButton = MessageBoxDefaultButton.Button1;
			// Default and Button1 both leave Button1 as the default; only Button2 and Button3
			// change it.
			if (defaultButton == UserErrorDefaultButton.Button2)
				objDefaultButton = MessageBoxDefaultButton.Button2;
			else if (defaultButton == UserErrorDefaultButton.Button3)
				objDefaultButton = MessageBoxDefaultButton.Button3;

			// MessageBoxIcon.Error and Stop share Hand's value, Warning shares Exclamation's, and
			// Information shares Asterisk's, so these cases also cover the aliases. Example:
			// Globals.DoError passes Error, which lands in the Hand case.
			switch(icon)
			{
				case MessageBoxIcon.Hand:
					objResult = MessageBox.Show(strWhatHappened + "\n\r" + strMoreDetails, strWhereHappened, 
						                        buttons, MessageBoxIcon.Hand, objDefaultButton);
					break;
				case MessageBoxIcon.Exclamation: 
					objResult = MessageBox.Show(strWhatHappened + "\n\r"  + strMoreDetails, strWhereHappened, 
						                        buttons, MessageBoxIcon.Exclamation, objDefaultButton);
					break;
				case MessageBoxIcon.Asterisk:
					objResult = MessageBox.Show(strWhatHappened + "\n\r" + strMoreDetails, strWhereHappened, 
						                        buttons, MessageBoxIcon.Asterisk, objDefaultButton);
					break;
				case MessageBoxIcon.Question: 
					objResult = MessageBox.Show(strWhatHappened + "\n\r" + strMoreDetails, strWhereHappened, 
						                        buttons, MessageBoxIcon.Question, objDefaultButton);
					break;
				// None and any other value are shown with the Hand icon.
				default: 
					objResult = MessageBox.Show(strWhatHappened + "\n\r" + strMoreDetails, strWhereHappened, 
						                        buttons, MessageBoxIcon.Hand, objDefaultButton);
					break;
			}
			return objResult;
		}

		/// <summary>
		/// ShowDialog - produces the output
		/// </summary>
		/// <param name="strWhatHappened">Exception description</param>
		/// <param name="strWhereHappened">Assembly Info</param>
		/// <param name="objException">The exception to report</param>
		/// <param name="buttons">Message Box Buttons</param>
		/// <param name="icon">Message Box Icon</param>
		/// <param name="defaultButton">Message Box Default Button</param>
		/// <returns></returns>
		public static DialogResult ShowDialog(string strWhatHappened, string strWhereHappened, Exception objException,
			                                  MessageBoxButtons buttons, MessageBoxIcon icon, 
			                                  UserErrorDefaultButton defaultButton)
		{ 
			_strExceptionType = objException.GetType().FullName;
			string strSource = String.Empty; 
			if (objException.Source == String.Empty | objException.Source == null ) 
				if (objException.InnerException != null)
					strSource = objException.InnerException.Source;
			
			// The detail text is always the full report that ExceptionToMore builds, so callers
			// supply only the summary and the caption.
			return ShowDialogInternal(strSource, strWhatHappened, strWhereHappened, ExceptionToMore(objException),  buttons, icon, defaultButton);
		}

		/// <summary>
		/// An enumeration of ADXExceptionManager Default Button.
		/// </summary>
		public enum UserErrorDefaultButton
		{
			/// <summary>
			/// A Default value that equals to the first button
			/// </summary>
			Default,

			/// <summary>
			/// The first button
			/// </summary>
			Button1,

			/// <summary>
			/// The second button
			/// </summary>
			Button2,

			/// <summary>
			/// The third button
			/// </summary>
			Button3
		}
		#endregion
	}
}

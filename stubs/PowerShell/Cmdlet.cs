// Stand-in for the PowerShell cmdlet API (System.Management.Automation): Cmdlet, PSCmdlet, CmdletAttribute,
// ParameterAttribute, SwitchParameter, ErrorRecord, ErrorCategory, PSArgumentNullException, VerbsCommon and
// VerbsData. A host sets a cmdlet's parameter properties and calls Invoke(), which checks the mandatory
// parameters, runs BeginProcessing, ProcessRecord and EndProcessing, and returns what WriteObject wrote;
// WriteError's records and WriteVerbose's messages are kept in Errors and VerboseMessages.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace System.Management.Automation
{
	public abstract class Cmdlet
	{
		readonly List<object> output = new List<object>();
		readonly List<ErrorRecord> errors = new List<ErrorRecord>();
		readonly List<string> verbose = new List<string>();

		/// <summary>
		/// These three lists are extra members that PowerShell's Cmdlet does not have. WriteObject,
		/// WriteError and WriteVerbose add to them, and Invoke returns a copy of the output list.
		/// </summary>
		public IList<object> Output { get { return output; } }
		public IList<ErrorRecord> Errors { get { return errors; } }
		public IList<string> VerboseMessages { get { return verbose; } }

		public IEnumerable Invoke()
		{
			foreach (var p in GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public))
			{
				var attr = (ParameterAttribute)p.GetCustomAttributes(typeof(ParameterAttribute), true).FirstOrDefault();
				if (attr == null || !attr.Mandatory) continue;
				var v = p.GetValue(this, null);
				if (v == null || (v is string && ((string)v).Length == 0))
					throw new PSArgumentNullException(p.Name, "Cannot bind argument to parameter '" + p.Name + "' because it is null or empty.");
			}
			BeginProcessing();
			ProcessRecord();
			EndProcessing();
			return output.ToList();
		}

		protected virtual void BeginProcessing() { }
		protected virtual void ProcessRecord() { }
		protected virtual void EndProcessing() { }

		public void WriteObject(object sendToPipeline) { output.Add(sendToPipeline); }
		public void WriteError(ErrorRecord errorRecord) { errors.Add(errorRecord); }
		public void WriteVerbose(string text) { verbose.Add(text); }
	}

	/// <summary>
	/// The body is empty here. PowerShell's PSCmdlet adds runtime members such as SessionState,
	/// MyInvocation and Host.
	/// </summary>
	public abstract class PSCmdlet : Cmdlet
	{
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class CmdletAttribute : Attribute
	{
		public CmdletAttribute(string verbName, string nounName) { VerbName = verbName; NounName = nounName; }
		public string VerbName { get; private set; }
		public string NounName { get; private set; }
		public bool SupportsShouldProcess { get; set; }
	}

	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
	public sealed class ParameterAttribute : Attribute
	{
		public ParameterAttribute() { Position = int.MinValue; }
		public bool Mandatory { get; set; }
		public int Position { get; set; }
	}

	public struct SwitchParameter
	{
		readonly bool isPresent;
		public SwitchParameter(bool isPresent) { this.isPresent = isPresent; }
		public bool IsPresent { get { return isPresent; } }
		public static implicit operator SwitchParameter(bool value) { return new SwitchParameter(value); }
		public static implicit operator bool(SwitchParameter value) { return value.isPresent; }
	}

	public class ErrorRecord
	{
		public ErrorRecord(Exception exception, string errorId, ErrorCategory errorCategory, object targetObject)
		{
			Exception = exception; FullyQualifiedErrorId = errorId; Category = errorCategory; TargetObject = targetObject;
		}

		public Exception Exception { get; private set; }
		public string FullyQualifiedErrorId { get; private set; }
		/// <summary>
		/// In this stub the category sits directly on the record. PowerShell's ErrorRecord reaches
		/// it through its CategoryInfo property.
		/// </summary>
		public ErrorCategory Category { get; private set; }
		public object TargetObject { get; private set; }
	}

	public enum ErrorCategory
	{
		/// <summary>
		/// Only five members are declared, each with the same number it has in PowerShell's
		/// ErrorCategory.
		/// </summary>
		NotSpecified = 0, InvalidArgument = 5, InvalidData = 6, InvalidOperation = 7, ObjectNotFound = 13
	}

	public class PSArgumentNullException : ArgumentNullException
	{
		public PSArgumentNullException(string paramName, string message) : base(paramName, message) { }
	}

	public static class VerbsCommon
	{
		public const string Copy = "Copy", New = "New";
	}

	public static class VerbsData
	{
		public const string Export = "Export", Import = "Import";
	}
}

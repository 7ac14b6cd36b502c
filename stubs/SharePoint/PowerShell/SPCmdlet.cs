// Stand-in for SharePoint 2010's SPCmdlet (Microsoft.SharePoint.PowerShell): a cmdlet whose record is processed by
// InternalValidate then, unless SkipProcessCurrentRecord was called, InternalProcessRecord.
using System;
using System.Management.Automation;

namespace Microsoft.SharePoint.PowerShell
{
	public abstract class SPCmdlet : PSCmdlet
	{
		bool skip;

		protected virtual void InternalValidate() { }
		protected abstract void InternalProcessRecord();

		protected override void ProcessRecord()
		{
			skip = false;
			InternalValidate();
			if (skip) return;
			InternalProcessRecord();
		}

		protected void SkipProcessCurrentRecord() { skip = true; }

		protected void WriteResult(object sendToPipeline) { WriteObject(sendToPipeline); }

		protected void WriteError(Exception exception, ErrorCategory category, object target)
		{
			WriteError(new ErrorRecord(exception, exception.GetType().Name, category, target));
		}
	}
}

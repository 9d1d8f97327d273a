namespace SelriVia

{
	using System;

	/// <summary>
	/// Tells the worker's ProgressChanged handler which event a report is for; it travels as the
	/// report's ProgressPercentage.
	/// </summary>
	internal enum UploadMessageTypes {UploadConfiguration, UploadWebpage, UploadFirmware, UploadBlockStatus}

	/// <summary>
	/// called periodically by the event generator while the serial port is being configured
	/// </summary>
	public class ConfigurationEventArgs:EventArgs
	{
		/// <summary>
		/// Upper bound of the range that configuration progress is reported against.
		/// </summary>
		internal int Maximum { get; private set; }

		internal ConfigurationEventArgs(int maxStatus)
		{
			Maximum = maxStatus;
		}
	}

	/// <summary>
	/// Periodically returns the status of the webpage upload which counts the number of files
	/// </summary>
	public class WebpageStatusEventArgs:EventArgs
	{
		/// <summary>
		/// The index passed in by the caller; compared with Total to show upload progress.
		/// </summary>
		internal int FileCount { get; private set; }
		internal int Total { get; private set; }
		internal string FileName { get; private set; }
		internal StatusCode Status { get; private set; }
		
		internal WebpageStatusEventArgs(int fileIndex, int total, string file,
			StatusCode result)
		{
			FileCount = fileIndex;
			Total = total;
			FileName = file;
			Status = result;
		}

		internal enum StatusCode {Uploading, Success, Failure}
	}

	/// <summary>
	/// Periodically returns the status of the upload without totals
	/// </summary>
	public class FirmwareStatusEventArgs:EventArgs
	{
		internal string Message { get; private set; }

		internal FirmwareStatusEventArgs(string message)
		{
			Message = message;
		}
	}

	/// <summary>
	/// Periodically returns the status of the firmware upload also with totals
	/// </summary>
	public class FirmwareStatusWithEventArgs:FirmwareStatusEventArgs
	{
		/// <summary>
		/// Adds a total to the base message, so handlers can scale progress.
		/// </summary>
		internal int Total { get; private set; }

		internal FirmwareStatusWithEventArgs(string message, int total)
			:base(message)
		{
			Total = total;
		}
	}

}

using System;

namespace Agilent.Synthetic.DeviceDiscovery
{
	/// <summary>
	/// Levels of a reported message. The names are the level texts that the status bar queue reads.
	/// </summary>
	public enum ErrorLevel { Info, Warning, Error, Fatal };

	/// <summary>
	/// Handler for errors and messages raised through ErrorCreator.OnError
	/// </summary>
	public delegate void ErrorEventHandler(object sender, ErrorEventArgs e);

	/// <summary>
	/// A message and its level
	/// </summary>
	public class ErrorEventArgs : EventArgs
	{
		private ErrorLevel level;
		private string message;

		public ErrorEventArgs(ErrorLevel level, string message)
		{
			this.level = level;
			this.message = message;
		}

		public ErrorLevel Level
		{
			get { return level; }
		}

		public string Message
		{
			get { return message; }
		}
	}

	/// <summary>
	/// Hands errors and messages to whoever listens to OnError
	/// </summary>
	public class ErrorCreator
	{
		public event ErrorEventHandler OnError;

		public void RaiseError(string message)
		{
			Raise(ErrorLevel.Error, message);
		}

		public void RaiseInfo(string message)
		{
			Raise(ErrorLevel.Info, message);
		}

		private void Raise(ErrorLevel level, string message)
		{
			ErrorEventHandler handler = OnError;
			if (handler != null)
			{
				handler(this, new ErrorEventArgs(level, message));
			}
		}
	}
}

using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace Agilent.Synthetic.DeviceDiscovery.VISAShell
{
	/// <summary>
	/// A program to run for an instrument of one model, as listed in VISAShell.xml.
	/// In Program and Arguments, {IP} and {Model} stand for the instrument's.
	/// </summary>
	public class VISAShellCommand
	{
		/// <summary>
		/// Model the command is for, or "*" for every model
		/// </summary>
		[XmlAttribute]
		public string Model = "*";
		/// <summary>
		/// Menu text
		/// </summary>
		[XmlAttribute]
		public string Action = "";
		[XmlAttribute]
		public string Program = "";
		[XmlAttribute]
		public string Arguments = "";
		/// <summary>
		/// Whether a double-click runs this command
		/// </summary>
		[XmlAttribute]
		public bool Default = false;

		/// <summary>
		/// Returns a handler that runs the command for the instrument with that IP and model
		/// </summary>
		public EventHandler ExecuteDelegate(string ip, string model)
		{
			return new EventHandler(new Execution(this, ip, model).Execute);
		}

		/// <summary>
		/// The command bound to one instrument
		/// </summary>
		private class Execution
		{
			private string program;
			private string arguments;

			public Execution(VISAShellCommand command, string ip, string model)
			{
				program = command.Program.Replace("{IP}", ip).Replace("{Model}", model);
				arguments = command.Arguments.Replace("{IP}", ip).Replace("{Model}", model);
			}

			/// <summary>
			/// A program that can't be started is passed over, as MainDlg's double-click does
			/// </summary>
			public void Execute(object sender, EventArgs e)
			{
				try
				{
					Process.Start(program, arguments);
				}
				catch (System.ComponentModel.Win32Exception)
				{
				}
			}
		}
	}

	/// <summary>
	/// The shell commands of VISAShell.xml, beside the program
	/// </summary>
	public class VISAShellCommands
	{
		private static VISAShellCommand[] commands = new VISAShellCommand[0];

		/// <summary>
		/// Reads VISAShell.xml again. Without the file there are no commands.
		/// </summary>
		public static void UpdateVISAShell()
		{
			string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "VISAShell.xml");
			commands = new VISAShellCommand[0];
			if (File.Exists(file))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(VISAShellCommand[]), new XmlRootAttribute("VISAShell"));
				using (StreamReader reader = new StreamReader(file))
				{
					commands = (VISAShellCommand[])serializer.Deserialize(reader);
				}
			}
		}

		/// <summary>
		/// The commands for a model, in file order
		/// </summary>
		public static ICollection ShellCommands(string model)
		{
			ArrayList found = new ArrayList();
			foreach (VISAShellCommand command in commands)
			{
				if (command.Model == "*" || command.Model == model)
				{
					found.Add(command);
				}
			}
			return found;
		}

		/// <summary>
		/// The model's default command, or null
		/// </summary>
		public static VISAShellCommand DefaultCommand(string model)
		{
			foreach (VISAShellCommand command in ShellCommands(model))
			{
				if (command.Default)
				{
					return command;
				}
			}
			return null;
		}
	}
}

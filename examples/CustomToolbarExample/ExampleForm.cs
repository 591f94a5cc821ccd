using System;
using System.Drawing;
using System.Windows.Forms;
using Agilent.SyntheticGUI.CustomControls;

namespace CustomToolbarExample
{
	/// <summary>
	/// Example of the CustomToolbar: two buttons with a separator between them, the second one
	/// disabled. A click on a button prints its text.
	/// </summary>
	public class ExampleForm : Form
	{
		private CustomToolbar toolbar = new CustomToolbar();

		public ExampleForm()
		{
			ImageList images = new ImageList();
			images.Images.Add(Blank());
			images.Images.Add(Blank());
			toolbar.ImageList = images;

			ToolBarButton open = new ToolBarButton("Open");
			open.ImageIndex = 0;
			ToolBarButton separator = new ToolBarButton();
			separator.Style = ToolBarButtonStyle.Separator;
			ToolBarButton save = new ToolBarButton("Save");
			save.ImageIndex = 1;
			save.Enabled = false;
			toolbar.Buttons.AddRange(new ToolBarButton[] { open, separator, save });
			toolbar.ButtonClick += new ToolBarButtonClickEventHandler(toolbar_ButtonClick);

			Controls.Add(toolbar);
			Text = "CustomToolbar example";
		}

		/// <summary>
		/// Placeholder image: a white square in a transparent frame
		/// </summary>
		private static Bitmap Blank()
		{
			Bitmap image = new Bitmap(16, 16);
			using (Graphics g = Graphics.FromImage(image))
			{
				g.FillRectangle(Brushes.White, 2, 2, 12, 12);
			}
			return image;
		}

		private void toolbar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
			Console.WriteLine(e.Button.Text);
		}

		[STAThread]
		static void Main()
		{
			Application.Run(new ExampleForm());
		}
	}
}

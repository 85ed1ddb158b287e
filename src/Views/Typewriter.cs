/*
 * A borderless WinForms window for typewriter text. Create first asks for the text in a modal
 * annotation dialog and opens this window only if that dialog returns true. Escape cancels.
 * Ctrl+Enter or switching away closes the window and marks non-empty text for applying. On close,
 * marked text goes to the PDF viewer model, and the box is then cleared.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using WritingHelper.Views;
using WritingHelper.Models;
using System.Windows;
using System.Windows.Media;
using System.Drawing;

namespace WritingHelper.Views
{
	public class Typewriter : Form
	{
		private IContainer components;
		private TextBox textBox1;
		/// <summary>
		/// Both flags are read only in Typewriter_FormClosed; the text is applied only when apply
		/// is set and cancelled is not.
		/// </summary>
		private bool apply;
		private bool cancelled;

		public Typewriter()
		{
			InitializeComponent();
		}

		internal void Create(System.Drawing.Point location, int width, float size)
		{
			this.FormBorderStyle = FormBorderStyle.None;
			this.DoubleBuffered = true;
			this.StartPosition = FormStartPosition.Manual;
			this.Location = location;
			this.Width = width;
			// The font is 86% of the requested size, so a size of 20 gives 17.2 points.
			this.textBox1.Font = new System.Drawing.Font(new System.Drawing.FontFamily("Arial"), size * 0.86f);
			AnnotationTextWindow annotationWindow = new AnnotationTextWindow();
			annotationWindow.Owner = Globals.MainWindow;
			annotationWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			if(annotationWindow.ShowDialog().Value == true)
			{
				this.textBox1.Text = annotationWindow.InputTextBox.Text;
				this.Show();
			}
		}

		private void myTextBox1_KeyDown(object sender, KeyEventArgs e)
		{
			switch (e.KeyCode)
			{
				case Keys.Escape:
					cancelled = true;
					Close();
					break;
				default:
					// When Ctrl+Enter is pressed with an empty box, the window closes as cancelled
					// and nothing is applied.
					if (e.Control && e.KeyCode == Keys.Return)
					{
						if(string.IsNullOrEmpty(textBox1.Text))
						{ 
							cancelled = true;
							Close();
						}
						else
						{
							apply = true;
						}
						Close();
					}
					break;
			}
		}

		/// <summary>
		/// Losing activation ends editing the same way Ctrl+Enter does.
		/// </summary>
		private void Typewriter_Deactivate(object sender, EventArgs e)
		{
			if (string.IsNullOrEmpty(textBox1.Text))
			{
				cancelled = true;
				Close();
			}
			else
			{
				apply = true;
			}
			Close();
		}

		private void Typewriter_FormClosed(object sender, FormClosedEventArgs e)
		{
			if (apply && !cancelled)
			{
				//Apply typewriter text
				Globals.PdfViewerVM.typewriterTextbox = textBox1;
				Globals.PdfViewerVM.typewriterApply = true;
				Globals.PdfViewerVM.ApplyTypewriter();
			}

			textBox1.Text = string.Empty;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent()
		{
			 this.textBox1 = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			 
			// textBox1
			 
			this.textBox1.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.textBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBox1.Font = new System.Drawing.Font("Arial", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			this.textBox1.Location = new System.Drawing.Point(0, 0);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(450, 400);
			this.textBox1.TabIndex = 0;
			this.textBox1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.myTextBox1_KeyDown);
			 
			// Typewriter
			 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.Color.White;
			this.CausesValidation = false;
			this.ClientSize = new System.Drawing.Size(450, 400);
			this.ControlBox = false;
			this.Controls.Add(this.textBox1);
			this.ForeColor = System.Drawing.SystemColors.ActiveCaption;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "Typewriter";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.TransparencyKey = System.Drawing.Color.White;
			this.Deactivate += new System.EventHandler(this.Typewriter_Deactivate);
			this.FormClosed += Typewriter_FormClosed;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}
}

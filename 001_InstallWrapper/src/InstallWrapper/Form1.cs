/*
 * Chooses one of two installer paths from the command-line arguments by host OS bitness, runs it,
 * waits for it to finish, then closes the application. The constructor stores the arguments, and
 * the Load handler does all the work, so the form is only briefly shown. The path is tried as
 * given first, then under the startup folder.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using Mideno.USBMeterReader.CustomActions;


namespace InstallWrapper
{
	public class Form1 : System.Windows.Forms.Form
	{
		private string[] local_args = null;
		
		private System.ComponentModel.IContainer components;
		
		public Form1(string[] args)
		{
			InitializeComponent();
			local_args = args;
		}

		void Form1_Load(object sender, EventArgs e)
		{
			// Index 1 on 64-bit, else 0. For example, with arguments "a32.exe a64.exe /q" on
			// 64-bit, a64.exe runs with "/q".
			int arch = HostOSInfo.getHostOSArchitecture() == 64 ? 1 : 0;
	    	try
	    	{
	    		if (System.IO.File.Exists(local_args[arch]))
	    		{
	    			Process p = new Process();
			    	p.StartInfo.FileName = (local_args[arch]);
			    	p.StartInfo.WorkingDirectory = (Application.StartupPath);
					// Only an exact count of three passes the third argument.
					if (local_args.Length == 3)
					{
						p.StartInfo.Arguments = (local_args[2]);
					}
			    	p.Start();
			    	// Blocks until the installer ends, so the exit below follows its completion.
			    	p.WaitForExit();
	    		}
	    		else if (System.IO.File.Exists(Application.StartupPath + "\\" + local_args[arch]))
	    		{
	    			Process p = new Process();
			    	p.StartInfo.FileName = (Application.StartupPath + "\\" + local_args[arch]);
			    	p.StartInfo.WorkingDirectory = (Application.StartupPath);
					if (local_args.Length == 3)
					{
						p.StartInfo.Arguments = (local_args[2]);
					}
			    	p.Start();
			    	p.WaitForExit();
	    		}
	    		else
	    		{
	    			MessageBox.Show("didnt find file " + local_args[arch] + " or " + Application.StartupPath + "\\" + local_args[arch]);
	    		}
	    		
	    	}
	    	catch (Exception ex)
	    	{
	    		// A missing argument at the chosen index also ends up here.
	    		MessageBox.Show(ex.Message);
	    	}
			// Reached after success, a missing file or an error alike.
			Application.Exit();
		}
		
		
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		
		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// Form1
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(278, 63);
			this.Name = "Form1";
			this.Text = "Install wrapper";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.ResumeLayout(false);
		}
	}
}

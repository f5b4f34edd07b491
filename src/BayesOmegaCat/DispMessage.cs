/*
 * Small progress window: SetMsg stores a prefix ending in ": ", and ShowMessage sets the label to
 * that prefix plus a status text and repaints at once.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace BayesOmegaCat
{
    public class DispMessage
    : Form
    {
    	Label label1;
    	
    	Container components;
    	public string msg;
    	
    	public DispMessage()
    	{
    		InitializeComponent();
    	}
    	
    	void DisposeComponents()
    	{
    		if (components != null)
    			components.Dispose();
    	}
    	
    	protected override void Dispose(bool disposing)
    	{
    		if (disposing)
    		{
    			try
    			{
    				DisposeComponents();
    			}
    			finally
    			{
    				base.Dispose(true);
    			}
    		}
    		else
    		{
    			base.Dispose(false);
    		}
    	}
    	
    	void InitializeComponent()
    	{
    		label1 = new Label();
    		SuspendLayout();
    		label1.AutoSize = true;
    		label1.Font = new Font("MS UI Gothic", 12F, FontStyle.Regular, GraphicsUnit.Point, 128);
    		label1.Location = new Point(38, 51);
    		label1.Name = "label1";
    		label1.Size = new Size(46, 16);
    		label1.TabIndex = 0;
    		label1.Text = "label1";
    		AutoScaleDimensions = new SizeF(6F, 12F);
    		AutoScaleMode = AutoScaleMode.Font;
    		ClientSize = new Size(438, 135);
    		Controls.Add(label1);
    		Name = "DispMessage";
    		Text = "DispMessage";
    		Load += DispMessage_Load;
    		ResumeLayout(false);
    		PerformLayout();
    	}
    	
    	public void SetMsg(string str)
    	{
    		msg = str + ": ";
    	}
    	
    	public void ShowMessage(string s)
    	{
    		label1.Text = msg + s;
    		Update();
    		// Update and DoEvents let the label repaint while the caller keeps the UI thread busy
    		// in a long loop.
    		Application.DoEvents();
    	}
    	
    	/// <summary>
    	/// Load runs on the first Show and clears msg, so SetMsg must be called after Show.
    	/// </summary>
    	void DispMessage_Load(object sender, EventArgs e)
    	{
    		msg = "";
    	}
    }
}

using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using mcmc_cat;

namespace EqLmbd4C3m10n200
{
    public unsafe partial class Form1
    : Form
    {
    	Button buttonGO;
    	Button buttonClose;
    	SaveFileDialog saveFileDialog1;
    	OpenFileDialog openFileDialog1;
    	
    	Container components;
    	StreamReader fin;
    	int NBndry;
    	
    	Double* modelC;
    	
    	public Form1()
    	{
    		InitializeComponent();
    	}
    	
    	void DisposeComponents()
    	{
    		if (components != null)
    			((IDisposable)components).Dispose();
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
    		buttonGO = new Button();
    		buttonClose = new Button();
    		saveFileDialog1 = new SaveFileDialog();
    		openFileDialog1 = new OpenFileDialog();
    		SuspendLayout();
    		Point point = new Point(39, 108);
    		buttonGO.Location = point;
    		buttonGO.Name = "buttonGO";
    		Size size = new Size(75, 23);
    		buttonGO.Size = size;
    		buttonGO.TabIndex = 0;
    		buttonGO.Text = "GO";
    		buttonGO.UseVisualStyleBackColor = true;
    		buttonGO.Click += buttonGO_Click;
    		Point point2 = new Point(164, 110);
    		buttonClose.Location = point2;
    		buttonClose.Name = "buttonClose";
    		Size size2 = new Size(75, 23);
    		buttonClose.Size = size2;
    		buttonClose.TabIndex = 1;
    		buttonClose.Text = "Close";
    		buttonClose.UseVisualStyleBackColor = true;
    		buttonClose.Click += new EventHandler(buttonClose_Click);
    		openFileDialog1.FileName = "openFileDialog1";
    		SizeF sizef = new SizeF(6F, 12F);
    		AutoScaleDimensions = sizef;
    		AutoScaleMode = AutoScaleMode.Font;
    		Size size3 = new Size(284, 262);
    		ClientSize = size3;
    		Controls.Add(buttonClose);
    		Controls.Add(buttonGO);
    		Name = "Form1";
    		Text = "Form1";
    		ResumeLayout(false);
    	}
    	
    	/// <summary>
    	/// Skips lines until one starts with a slash; blank lines are skipped too. Throws at end of
    	/// file, where ReadLine returns null.
    	/// </summary>
    	void SeekSlash()
    	{
    		String str;
    		do 
    		{
    			str = fin.ReadLine();
    		} while (str.Length <= 0 || str[0] != '/');
    	}
    	
    	/// <summary>
    	/// Returns the pos-th non-empty token (zero-based) after splitting on space, tab, comma,
    	/// the listed wide character and slash; returns an empty string when there are too few
    	/// tokens.
    	/// </summary>
    	String SeekStr(String str, int pos)
    	{
    		String result = "";
    		char[] array = new char[5];
    		array[0] =  ' ';
    		array[1] =  '\t';
    		array[2] =  ',';
    		array[3] =  '腀';
    		array[4] =  '/';
    		String[] array2 = str.Split(array);
    		int num = array2.Length;
    		int num2 = -1;
    		int num3 = 0;
    		for (; ; )
    		{
    			if (array2[num3].Length > 0)
    			{
    				num2++;
    			}
    			num3++;
    			if (num2 == pos)
    			{
    				result = array2[num3 - 1];
    				break;
    			}
    			if (!(num3 < num))
    			{
    				break;
    			}
    		}
    		return result;
    	}
    	
    	Double sqr(Double v)
    	{
    		return v * v;
    	}
    	
    	/// <summary>
    	/// Maps v to a 1-based category from the ascending boundaries modelC[0..NBndry-1]. With
    	/// boundaries 1, 2, 3: v=0.5 gives 1, v=2 gives 2, v=2.5 gives 3, v=3 or more gives
    	/// NBndry+1 = 4.
    	/// </summary>
    	int ConvXtoCat(Double v)
    	{
    		int num = 0;
    		
    		// Checking the top boundary first guarantees the scan below stops inside the array.
    		if (modelC[NBndry - 1] <= v)
    		{
    			num = NBndry + 1;
    		}
    		else
    		{
    			int i = 0;
    			while (modelC[i] < v)
    			{
    				num++;
    				i++;
    			}
    			num++;
    		}
    		return num;
    	}
    	
    	/// <summary>
    	/// In-place ascending quicksort of d[Lb..Ub], both ends inclusive. It recurses on the left
    	/// part and loops on the right part, which keeps recursion shallower.
    	/// </summary>
    	void qSort(Double* d, int Lb, int Ub)
    	{
    		if (Lb < Ub)
    		{
    			for (; ; )
    			{
    				Double num = d[(Lb + Ub) / 2];
    				int i = Lb;
    				int i2 = Ub;
    				do
    				{
    					if (d[i] < num)
    					{
    						do
    						{
    							i++;
    						} while (d[i] < num);
    					}
    					if (num < d[i2])
    					{
    						do
    						{
    							i2--;
    						} while (num < d[i2]);
    					}
    					if (i > i2)
    					{
    						break;
    					}
    					Double num2 = d[i];
    					d[i] = d[i2];
    					d[i2] = num2;
    					i++;
    					i2--;
    				} while (i <= i2);
    				qSort(d, Lb, i2);
    				Lb = i;
    				// i at or beyond Ub leaves nothing to sort on the right.
    				if (i >= Ub)
    				{
    					break;
    				}
    			}
    		}
    	}
    	
    	/// <summary>
    	/// Step-size multiplier from an acceptance rate: above 0.5 it grows, e.g. 0.6 gives 2.8;
    	/// below 0.3 it shrinks, e.g. 0.1 gives 1/7. Between 0.3 and 0.5 it is 1 and ck is
    	/// unchanged; otherwise ck is incremented.
    	/// </summary>
    	Double scale_sgm(Double acpt_r, int* ck)
    	{
    		Double result = 1;
    		if (acpt_r > 0.5)
    		{
    			*ck = *ck + 1;
    			result = (acpt_r - 0.5) * 9 * 2 + 1;
    		}
    		else if (acpt_r < 0.3)
    		{
    			*ck = *ck + 1;
    			result = 1 / ((0.3 - acpt_r) * 9 / 0.3 + 1);
    		}
    		return result;
    	}
    	
    	/// <summary>
    	/// True only when i1 is within 0..NSimu_1 and arry[i1] is at most rho.
    	/// </summary>
    	bool check(Double* arry, Double rho, int i1, int NSimu_1)
    	{
    		bool result = false;
    		if (i1 <= NSimu_1)
    		{
    			result = false;
    			if (arry[i1] <= rho)
    			{
    				result = true;
    			}
    		}
    		return result;
    	}
    	
    	void buttonClose_Click(Object sender, EventArgs e)
    	{
    		Close();
    	}
    }
}

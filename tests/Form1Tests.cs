/*
 * Tests Form1 end to end and through its private helpers. DoSimulation reads settings files
 * written by WriteSettings, and its tab-separated results file is parsed back. Private methods are
 * reached by reflection through Call, with pointer arguments passed as IntPtr.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using EqLmbd4C3m10n200;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EqLmbd4C3m10n200.Tests
{
    public unsafe class Form1Tests
    {
    	/// <summary>
    	/// Invokes a non-public instance method by name; results come back boxed.
    	/// </summary>
    	static Object Call(Form1 form, String name, params Object[] args)
    	{
    		return typeof(Form1).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
    	}
    	
    	static String WriteSettings(String seed_section)
    	{
    		String path = Path.GetTempFileName();
    		// Each section is a slash-prefixed title line followed by its values; the caller
    		// appends the seed section so a test can leave it out.
    		File.WriteAllText(path, "/R\n2\n/N M\n100 5\n/loading, error SD\n0.7 0.7141\n/boundaries\n3 -1 0 1\n"
    			+ "/NSimu, burn-in\n500 300\n" + seed_section);
    		return path;
    	}
    	
    	[Fact]
    	public void CloseClosesTheForm()
    	{
    		Form1 form = new Form1();
    		// Showing the form makes the button visible, which PerformClick needs before it raises
    		// Click.
    		form.Show();
    		((Button)form.Controls["buttonClose"]).PerformClick();
    		Assert.True(form.IsDisposed);
    	}
    	
    	[Fact]
    	public void GoWritesOneRowPerDataSet()
    	{
    		String results = Path.GetTempFileName();
    		new Form1().DoSimulation(WriteSettings("/seed\n12345\n"), results);
    		String[] lines = File.ReadAllLines(results);
    		// A header line plus rows 1 and 2.
    		Assert.Equal(3, lines.Length);
    		Assert.Equal("data set\trho\tEAP\tSD\tMED\tMAP\tlower\tupper\tP", lines[0]);
    		for (int r = 1; r <= 2; r++)
    		{
    			Double[] v = Array.ConvertAll(lines[r].Split('\t'), Double.Parse);
    			Assert.Equal(r, v[0]);
    			// Both rows must report the same rho to four decimals, while EAP only has to land
    			// within 0.15 of it.
    			Assert.Equal(0.8277, v[1], 4);
    			Assert.InRange(v[2], v[1] - 0.15, v[1] + 0.15);
    			// MED and MAP must lie inside lower..upper, which itself stays inside (0,1).
    			Assert.InRange(v[4], v[6], v[7]);
    			Assert.InRange(v[5], v[6], v[7]);
    			Assert.True(v[6] > 0 && v[7] < 1);
    		}
    	}
    	
    	[Fact]
    	public void SettingsWithoutASectionThrow()
    	{
    		// A settings file with no seed section makes DoSimulation throw
    		// NullReferenceException.
    		Assert.Throws<NullReferenceException>(() => new Form1().DoSimulation(WriteSettings(""), Path.GetTempFileName()));
    	}
    	
    	[Fact]
    	public void ConvXtoCatAtAndBetweenBoundaries()
    	{
    		Form1 form = new Form1();
    		Double* c = stackalloc Double[3];
    		c[0] = 1;
    		c[1] = 2;
    		c[2] = 3;
    		// Mono's FieldInfo.SetValue does not store pointers, so the field is set through IL.
    		DynamicMethod set_modelC = new DynamicMethod("set_modelC", null, new[] { typeof(Form1), typeof(IntPtr) }, typeof(Form1));
    		ILGenerator il = set_modelC.GetILGenerator();
    		il.Emit(OpCodes.Ldarg_0);
    		il.Emit(OpCodes.Ldarg_1);
    		il.Emit(OpCodes.Stfld, typeof(Form1).GetField("modelC", BindingFlags.NonPublic | BindingFlags.Instance));
    		il.Emit(OpCodes.Ret);
    		set_modelC.Invoke(null, new Object[] { form, (IntPtr)c });
    		typeof(Form1).GetField("NBndry", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, 3);
    		// With boundaries 1, 2, 3, the value 1.5 maps to category 2, while 3 and 9 both map to
    		// 4.
    		Double[] v = { 0.5, 1, 1.5, 2, 2.5, 3, 9 };
    		int[] cat = { 1, 1, 2, 2, 3, 4, 4 };
    		for (int i = 0; i < v.Length; i++)
    			Assert.Equal(cat[i], Call(form, "ConvXtoCat", v[i]));
    	}
    	
    	[Fact]
    	public void SeekStrTokens()
    	{
    		Form1 form = new Form1();
    		// Tokens are split on spaces, commas and tabs, and index 2 of two tokens gives an
    		// empty string.
    		Assert.Equal("0.4", Call(form, "SeekStr", " 0.4,\t0.9165", 0));
    		Assert.Equal("0.9165", Call(form, "SeekStr", " 0.4,\t0.9165", 1));
    		Assert.Equal("", Call(form, "SeekStr", " 0.4,\t0.9165", 2));
    	}
    	
    	[Fact]
    	public void QSortWithRepeatedValues()
    	{
    		Double[] d = { 3, 1, 2, 3, 1, 0, 2, 3 };
    		// fixed pins the array so the pointer stays valid while qSort sorts indices 0 through
    		// Length-1 in place.
    		fixed (Double* p = d)
    			Call(new Form1(), "qSort", (IntPtr)p, 0, d.Length - 1);
    		Assert.Equal(new Double[] { 0, 1, 1, 2, 2, 3, 3, 3 }, d);
    	}
    	
    	[Fact]
    	public void ScaleSgmBranches()
    	{
    		Form1 form = new Form1();
    		int ck = 0;
    		Object p = (IntPtr)(&ck);
    		Assert.Equal(2.8, (Double)Call(form, "scale_sgm", 0.6, p), 10);
    		Assert.Equal(1.0 / 7, (Double)Call(form, "scale_sgm", 0.1, p), 10);
    		Assert.Equal(2, ck);
    		// Input 0.4 returns 1.0 and leaves the counter at 2, where it stood after the calls
    		// with 0.6 and 0.1.
    		Assert.Equal(1.0, (Double)Call(form, "scale_sgm", 0.4, p));
    		Assert.Equal(2, ck);
    	}
    	
    	[Fact]
    	public void CheckAtAndPastTheEnd()
    	{
    		Double[] d = { 0.1, 0.5 };
    		fixed (Double* p = d)
    		{
    			Object arry = (IntPtr)p;
    			Form1 form = new Form1();
    			Assert.Equal(true, Call(form, "check", arry, 0.5, 1, 1));
    			Assert.Equal(false, Call(form, "check", arry, 0.4, 1, 1));
    			// Passing 2 instead of 1 as the third argument yields false even for the matching
    			// 0.5.
    			Assert.Equal(false, Call(form, "check", arry, 0.5, 2, 1));
    		}
    	}
    }
}

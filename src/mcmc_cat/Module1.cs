/*
 * Holds the unmanaged state of the sampler, the kernel density estimate used for the MAP value,
 * and the allocation pair all these arrays pass through. MCMC_Cat is a container whose pointer
 * fields the caller fills; clear_me frees the non-null ones except XCat, which stays owned by the
 * caller. CalcDistri copies the samples in Init, evaluates the density on a grid in do_calc, and
 * frees both its arrays on disposal. Both classes free from Dispose and from the finalizer alike.
 */
using System;
using System.Runtime.InteropServices;
using BayesOmegaCat;

namespace mcmc_cat
{
    internal unsafe class MCMC_Cat
    : IDisposable
    {
    	/// <summary>
    	/// Points at a generator copy owned by this object and freed in clear_me.
    	/// </summary>
    	public rnp2to191.RNP2to191* rn;
    	public string header_msg;
    	public int N;
    	public int M;
    	public int NBndry;
    	public int NSimu;
    	/// <summary>
    	/// Borrowed: clear_me does not free it.
    	/// </summary>
    	public int** XCat;
    	public Double** T;
    	public Double** mu;
    	public Double** Lambda;
    	public Double** C;
    	public Double** sgmE;
    	public Double* Rel;
    	public Double* sd_Lambda;
    	public Double* sd_C;
    	public Double* sd_sgmE;
    	public Double* sd_mu;
    	public Double* sd_T;
    	public int* acpt_Lambda;
    	public int* acpt_C;
    	public int* acpt_T;
    	public int* acpt_mu;
    	public int* acpt_sgmE;
    	
    	public MCMC_Cat()
    	{
    	}
    	
    	~MCMC_Cat()
    	{
    		Dispose(false);
    	}
    	
    	public void Dispose()
    	{
    		Dispose(true);
    		GC.SuppressFinalize(this);
    	}
    	
    	/// <summary>
    	/// disposing is ignored, so the finalizer frees the unmanaged arrays too.
    	/// </summary>
    	protected virtual void Dispose(bool disposing)
    	{
    		clear_me();
    	}
    	
    	/// <summary>
    	/// Chains are freed row by row for rows 0..NSimu, so NSimu must still hold the value they
    	/// were allocated with.
    	/// </summary>
    	public void clear_me()
    	{
    		int s;
    		
    		if (rn != null)
    			Module1.delete(rn);
    		if (Lambda != null)
    		{
    			s = 0;
    			if (s <= NSimu)
    			{
    				do 
    				{
    					Module1.delete(Lambda[s]);
    					s++;
    				} while (!(s > NSimu));
    			}
    			Module1.delete(Lambda);
    		}
    		if (C != null)
    		{
    			s = 0;
    			if (s <= NSimu)
    			{
    				do 
    				{
    					Module1.delete(C[s]);
    					s++;
    				} while (!(s > NSimu));
    			}
    			Module1.delete(C);
    		}
    		if (sgmE != null)
    		{
    			s = 0;
    			if (s <= NSimu)
    			{
    				do 
    				{
    					Module1.delete(sgmE[s]);
    					s++;
    				} while (!(s > NSimu));
    			}
    			Module1.delete(sgmE);
    		}
    		if (T != null)
    		{
    			s = 0;
    			if (s <= NSimu)
    			{
    				do 
    				{
    					Module1.delete(T[s]);
    					s++;
    				} while (!(s > NSimu));
    			}
    			Module1.delete(T);
    		}
    		if (mu != null)
    		{
    			s = 0;
    			if (s <= NSimu)
    			{
    				do 
    				{
    					Module1.delete(mu[s]);
    					s++;
    				} while (!(s > NSimu));
    			}
    			Module1.delete(mu);
    		}
    		
    		if (sd_Lambda != null)
    			Module1.delete(sd_Lambda);
    		if (sd_C != null)
    			Module1.delete(sd_C);
    		if (sd_sgmE != null)
    			Module1.delete(sd_sgmE);
    		if (sd_T != null)
    			Module1.delete(sd_T);
    		if (sd_mu != null)
    			Module1.delete(sd_mu);
    		if (Rel != null)
    			Module1.delete(Rel);
    		if (acpt_Lambda != null)
    			Module1.delete(acpt_Lambda);
    		if (acpt_C != null)
    			Module1.delete(acpt_C);
    		if (acpt_T != null)
    			Module1.delete(acpt_T);
    		if (acpt_mu != null)
    			Module1.delete(acpt_mu);
    		if (acpt_sgmE != null)
    			Module1.delete(acpt_sgmE);
    	}
    }
    
    internal unsafe class CalcDistri
    : IDisposable
    {
    	public Double* distri;
    	public int n;
    	public int n1;
    	public int n2;
    	public Double s_x;
    	public Double e_x;
    	public Double w;
    	public Double* samples;
    	public int n_data;
    	public string msg;
    	
    	public CalcDistri()
    	{
    	}
    	
    	~CalcDistri()
    	{
    		Dispose(false);
    	}
    	
    	public void Dispose()
    	{
    		Dispose(true);
    		GC.SuppressFinalize(this);
    	}
    	
    	protected virtual void Dispose(bool disposing)
    	{
    		clearMe();
    	}
    	
    	public void clearMe()
    	{
    		if (distri != null)
    			Module1.delete(distri);
    		if (samples != null)
    			Module1.delete(samples);
    	}
    	
    	/// <summary>
    	/// distri gets vn+1 entries for grid points 0..vn; samples gets its own copy of vn_data
    	/// values, so vsamples stays with the caller.
    	/// </summary>
    	public void Init(int vn, int vn1, int vn2, Double vs_x, Double ve_x, Double vw, 
    		Double* vsamples, int vn_data, string vmsg)
    	{
    		int i;
    		uint size_samples;
    		uint size_distri;
    		
    		n = vn;
    		// 536870911 is the largest count whose 8-byte size fits in a uint; larger counts
    		// request uint.MaxValue bytes.
    		if ((uint)(vn + 1) <= 536870911u)
    			size_distri = (uint)(vn + 1 << 3);
    		else
    			size_distri = uint.MaxValue;
    		distri = (Double*)Module1.@new(size_distri);
    		n1 = vn1;
    		n2 = vn2;
    		s_x = vs_x;
    		e_x = ve_x;
    		w = vw;
    		n_data = vn_data;
    		if ((uint)vn_data <= 536870911u)
    			size_samples = (uint)(vn_data << 3);
    		else
    			size_samples = uint.MaxValue;
    		samples = (Double*)Module1.@new(size_samples);
    		i = 0;
    		if (i < n_data)
    		{
    			do 
    			{
    				samples[i] = vsamples[i];
    				i++;
    			} while (!(i >= n_data));
    		}
    		msg = vmsg;
    	}
    	
    	public Double sqr(Double v)
    	{
    		return v * v;
    	}
    	
    	public Double kernel(Double x, Double c, Double w)
    	{
    		Double z = (x - c) / w;
    		return Math.Exp(z * z * -0.5);
    	}
    	
    	/// <summary>
    	/// Gaussian kernel sum divided by √(2π)·w·n_data, giving a density that integrates to one.
    	/// </summary>
    	public Double k_ave(Double x)
    	{
    		int i;
    	
    		Double result;
    		Double z;
    		
    		i = 0;
    		result = 0;
    		if (i < n_data)
    		{
    			do 
    			{
    				z = (x - samples[i]) / w;
    				result = Math.Exp(z * z * -0.5) + result;
    				i++;
    			} while (!(i >= n_data));
    		}
    		return result / (Math.Sqrt(2 * Math.PI) * w * n_data);
    	}
    	
    	/// <summary>
    	/// Fills distri[n1..n2] with the density at s_x + (e_x - s_x)·k/n; with the Form1 call (n =
    	/// 1000 over [0, 1]) grid point k is k/1000.
    	/// </summary>
    	public void do_calc()
    	{
    		int k;
    		
    		DispMessage dispMessage = new DispMessage();
    		dispMessage.Show();
    		dispMessage.ShowMessage(msg + "I'm calculating...");
    		k = n1;
    		if (k <= n2)
    		{
    			do 
    			{
    				// With the Form1 call, n2 = 1000, so progress shows only at the first and last
    				// grid point.
    				if (k % 1000 == 0)
    				{
    					dispMessage.ShowMessage(msg + ": " + k + "/" + (n2 - n1));
    				}
    				distri[k] = k_ave((e_x - s_x) * k / n + s_x);
    				k++;
    			} while (!(k > n2));
    		}
    		dispMessage.Close();
    		dispMessage.Dispose();
    	}
    }
    
    /// <summary>
    /// The allocation pair of the unmanaged arrays.
    /// </summary>
    internal static unsafe class Module1
    {
    	/// <summary>
    	/// AllocHGlobal does not zero the block, so callers set every element they read.
    	/// </summary>
    	public static void* @new(uint size)
    	{
    		return (void*)Marshal.AllocHGlobal((IntPtr)(long)size);
    	}
    	
    	public static void delete(void* p)
    	{
    		Marshal.FreeHGlobal((IntPtr)p);
    	}
    }
}

/*
 * Checks that RNP2to191 streams repeat for a seed, stay in (0,1) and give standard normal draws,
 * and that CalcDistri turns samples into a density that sums to one and peaks near their centre.
 */
using System;
using mcmc_cat;
using rnp2to191;
using Xunit;

namespace EqLmbd4C3m10n200.Tests
{
    public unsafe class MCMCTests
    {
    	[Fact]
    	public void SeedGivesItsOwnStream()
    	{
    		RNP2to191 a = new RNP2to191(), b = new RNP2to191(), c = new RNP2to191();
    		a.set_seed(12345);
    		b.set_seed(12345);
    		c.set_seed(54321);
    		bool differ = false;
    		// The same seed must give identical draws, and a different seed must differ at least
    		// once in 1000 draws.
    		for (int i = 0; i < 1000; i++)
    		{
    			Double u = a.rand_u();
    			Assert.Equal(u, b.rand_u());
    			Assert.True(u > 0 && u < 1);
    			differ |= u != c.rand_u();
    		}
    		Assert.True(differ);
    	}
    	
    	[Fact]
    	public void NormalDrawsHaveMeanZeroAndVarianceOne()
    	{
    		RNP2to191 rn = new RNP2to191();
    		rn.set_seed(12345);
    		Double sum = 0, sum2 = 0;
    		for (int i = 0; i < 100000; i++)
    		{
    			Double x = rn.rand_n();
    			sum += x;
    			sum2 += x * x;
    		}
    		Assert.InRange(sum / 100000, -0.02, 0.02);
    		// Variance is the mean of squares minus the squared mean and must be within 0.03 of
    		// one.
    		Assert.InRange(sum2 / 100000 - (sum / 100000) * (sum / 100000), 0.97, 1.03);
    	}
    	
    	[Fact]
    	public void CalcDistriDensityIntegratesToOne()
    	{
    		Double* samples = stackalloc Double[5];
    		for (int i = 0; i < 5; i++)
    			samples[i] = 0.4 + 0.05 * i;
    		CalcDistri calcDistri = new CalcDistri();
    		calcDistri.Init(1000, 0, 1000, 0, 1, 0.05, samples, 5, "test");
    		calcDistri.do_calc();
    		Double sum = 0;
    		int k_max = 0;
    		for (int k = 0; k <= 1000; k++)
    		{
    			sum += calcDistri.distri[k];
    			if (calcDistri.distri[k] > calcDistri.distri[k_max])
    				k_max = k;
    		}
    		// Dividing the sum of the 1001 entries by 1000 approximates the integral, and the peak
    		// should sit near index 500.
    		Assert.InRange(sum / 1000, 0.99, 1.01);
    		Assert.InRange(k_max, 495, 505);
    		calcDistri.Dispose();
    	}
    }
}

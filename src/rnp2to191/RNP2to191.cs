using System;

namespace rnp2to191
{
    /// <summary>
    /// L'Ecuyer's combined multiple recursive generator MRG32k3a, period about 2^191.
    /// </summary>
    internal struct RNP2to191
    {
    	Double s10, s11, s12, s20, s21, s22;
    	
    	/// <summary>
    	/// All six state values take the seed, which must lie in 1..4294944442.
    	/// </summary>
    	public void set_seed(uint seed)
    	{
    		s10 = s11 = s12 = s20 = s21 = s22 = seed;
    	}
    	
    	/// <summary>
    	/// Uniform draw in (0,1).
    	/// </summary>
    	public Double rand_u()
    	{
    		Double p1 = (1403580 * s11 - 810728 * s10) % 4294967087;
    		if (p1 < 0)
    			p1 += 4294967087;
    		s10 = s11;
    		s11 = s12;
    		s12 = p1;
    		Double p2 = (527612 * s22 - 1370589 * s20) % 4294944443;
    		if (p2 < 0)
    			p2 += 4294944443;
    		s20 = s21;
    		s21 = s22;
    		s22 = p2;
    		if (p1 > p2)
    			return (p1 - p2) * 2.328306549295727688e-10;
    		return (p1 - p2 + 4294967087) * 2.328306549295727688e-10;
    	}
    	
    	/// <summary>
    	/// Standard normal draw by Box-Muller.
    	/// </summary>
    	public Double rand_n()
    	{
    		Double u = rand_u();
    		return Math.Sqrt(-2 * Math.Log(u)) * Math.Cos(2 * Math.PI * rand_u());
    	}
    }
}

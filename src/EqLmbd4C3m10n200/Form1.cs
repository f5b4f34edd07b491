/*
 * Runs a simulation study of a reliability coefficient for ordered-category responses, started
 * from the GO button. DoSimulation reads the settings file and then loops over R data sets. For
 * each one it draws the categorical responses of N subjects to M items from a one-factor model,
 * samples the model parameters with Metropolis steps in sweep, and writes summaries of the sampled
 * reliability to the results file. All arrays are unmanaged blocks from Module1.@new that must go
 * back through Module1.delete. The boundaries modelC and the response matrix XCat are shared with
 * the helpers through fields and reused across data sets, and the random stream carries over from
 * one data set to the next.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BayesOmegaCat;
using mcmc_cat;
using rnp2to191;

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
    	/// <summary>
    	/// Number of category boundaries in modelC; responses take categories 1..NBndry+1.
    	/// </summary>
    	int NBndry;
    	
    	/// <summary>
    	/// Category boundaries from the settings, scanned from the lowest by ConvXtoCat.
    	/// </summary>
    	Double* modelC;
    	
    	public Form1()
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
    		buttonGO = new Button();
    		buttonClose = new Button();
    		saveFileDialog1 = new SaveFileDialog();
    		openFileDialog1 = new OpenFileDialog();
    		SuspendLayout();
    		buttonGO.Location = new Point(39, 108);
    		buttonGO.Name = "buttonGO";
    		buttonGO.Size = new Size(75, 23);
    		buttonGO.TabIndex = 0;
    		buttonGO.Text = "GO";
    		buttonGO.UseVisualStyleBackColor = true;
    		buttonGO.Click += buttonGO_Click;
    		buttonClose.Location = new Point(164, 110);
    		buttonClose.Name = "buttonClose";
    		buttonClose.Size = new Size(75, 23);
    		buttonClose.TabIndex = 1;
    		buttonClose.Text = "Close";
    		buttonClose.UseVisualStyleBackColor = true;
    		buttonClose.Click += new EventHandler(buttonClose_Click);
    		openFileDialog1.FileName = "openFileDialog1";
    		AutoScaleDimensions = new SizeF(6F, 12F);
    		AutoScaleMode = AutoScaleMode.Font;
    		ClientSize = new Size(284, 262);
    		Controls.Add(buttonClose);
    		Controls.Add(buttonGO);
    		Name = "Form1";
    		Text = "Form1";
    		ResumeLayout(false);
    	}
    	
    	/// <summary>
    	/// Skips lines, empty ones included, until one starts with '/', so the next ReadLine
    	/// returns the value line after such a marker.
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
    	/// Returns the pos-th non-empty token, counting from 0, or an empty string when there are
    	/// fewer; e.g. "10, 5" splits into "10", "", "5", and pos 1 gives "5".
    	/// </summary>
    	String SeekStr(String str, int pos)
    	{
    		String result = "";
    		char[] separators = new char[5];
    		separators[0] = ' ';
    		separators[1] = '\t';
    		separators[2] = ',';
    		separators[3] = '腀';
    		separators[4] = '/';
    		String[] tokens = str.Split(separators);
    		int n_tokens = tokens.Length;
    		int k_token = -1;
    		int i = 0;
    		for (; ; )
    		{
    			if (tokens[i].Length > 0)
    			{
    				k_token++;
    			}
    			i++;
    			if (k_token == pos)
    			{
    				result = tokens[i - 1];
    				break;
    			}
    			if (!(i < n_tokens))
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
    	/// Category is one plus the number of boundaries strictly below v, so a value equal to a
    	/// boundary stays in the lower category; with boundaries -1, 0, 1: v = 0.5 gives 3, v = 0
    	/// gives 2, v = 2 gives 4.
    	/// </summary>
    	int ConvXtoCat(Double v)
    	{
    		int cat = 0;
    		
    		// Values at or above the top boundary take the top category directly, which also keeps
    		// the scan below inside the array.
    		if (modelC[NBndry - 1] <= v)
    		{
    			cat = NBndry + 1;
    		}
    		else
    		{
    			int i = 0;
    			while (modelC[i] < v)
    			{
    				cat++;
    				i++;
    			}
    			cat++;
    		}
    		return cat;
    	}
    	
    	/// <summary>
    	/// Sorts d[Lb..Ub] ascending in place by Hoare-style partitioning, recursing on the left
    	/// part and looping on the right part.
    	/// </summary>
    	void qSort(Double* d, int Lb, int Ub)
    	{
    		if (Lb < Ub)
    		{
    			for (; ; )
    			{
    				Double pivot = d[(Lb + Ub) / 2];
    				int i = Lb;
    				int j = Ub;
    				do
    				{
    					if (d[i] < pivot)
    					{
    						do
    						{
    							i++;
    						} while (d[i] < pivot);
    					}
    					if (pivot < d[j])
    					{
    						do
    						{
    							j--;
    						} while (pivot < d[j]);
    					}
    					if (i > j)
    					{
    						break;
    					}
    					Double tmp = d[i];
    					d[i] = d[j];
    					d[j] = tmp;
    					i++;
    					j--;
    				} while (i <= j);
    				qSort(d, Lb, j);
    				Lb = i;
    				if (i >= Ub)
    				{
    					break;
    				}
    			}
    		}
    	}
    	
    	/// <summary>
    	/// Proposal SD factor from an acceptance rate: above 0.5 it grows, e.g. 0.6 gives 2.8;
    	/// below 0.3 it shrinks, e.g. 0.2 gives 1/4; from 0.3 to 0.5 it is 1. Each change adds one
    	/// to *ck.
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
    	/// True when i1 is at most NSimu_1 and arry[i1] is at most rho; on sorted samples the
    	/// calling loop thus counts the samples not above rho.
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
    	
    	void buttonGO_Click(Object sender, EventArgs e)
    	{
    		if (openFileDialog1.ShowDialog() != DialogResult.OK)
    			return;
    		if (saveFileDialog1.ShowDialog() != DialogResult.OK)
    			return;
    		DoSimulation(openFileDialog1.FileName, saveFileDialog1.FileName);
    	}
    	
    	/// <summary>
    	/// Reads the settings, then for each data set generates the data, samples the posterior and
    	/// writes one results line.
    	/// </summary>
    	internal void DoSimulation(String settings_file, String results_file)
    	{
    		int R, N, M, NSimu, burn_in, i, j, k, r, s, ck;
    		Double lambda, sigma;
    		String str;
    		
    		// The settings hold, in this order and each after a line starting with '/': R; N and
    		// M; lambda and sigma; NBndry and its boundaries on one line; NSimu and burn_in; the
    		// seed.
    		fin = new StreamReader(settings_file);
    		SeekSlash();
    		R = int.Parse(SeekStr(fin.ReadLine(), 0));
    		SeekSlash();
    		str = fin.ReadLine();
    		N = int.Parse(SeekStr(str, 0));
    		M = int.Parse(SeekStr(str, 1));
    		SeekSlash();
    		str = fin.ReadLine();
    		lambda = Double.Parse(SeekStr(str, 0));
    		sigma = Double.Parse(SeekStr(str, 1));
    		SeekSlash();
    		str = fin.ReadLine();
    		NBndry = int.Parse(SeekStr(str, 0));
    		modelC = (Double*)Module1.@new((uint)(NBndry * sizeof(Double)));
    		for (k = 0; k < NBndry; k++)
    			modelC[k] = Double.Parse(SeekStr(str, k + 1));
    		SeekSlash();
    		str = fin.ReadLine();
    		NSimu = int.Parse(SeekStr(str, 0));
    		burn_in = int.Parse(SeekStr(str, 1));
    		SeekSlash();
    		RNP2to191 stream = new RNP2to191();
    		stream.set_seed(uint.Parse(SeekStr(fin.ReadLine(), 0)));
    		fin.Close();
    		
    		// Reliability of the generating model; with M = 10, lambda = 0.8, sigma = 0.6: rho =
    		// 64 / (64 + 3.6), about 0.947.
    		Double rho = sqr(M * lambda) / (sqr(M * lambda) + M * sqr(sigma));
    		// Allocated once and refilled for every data set; MCMC_Cat does not free it, so it is
    		// freed at the end.
    		int** XCat = (int**)Module1.@new((uint)(N * sizeof(int*)));
    		for (i = 0; i < N; i++)
    			XCat[i] = (int*)Module1.@new((uint)(M * sizeof(int)));
    		StreamWriter fout = new StreamWriter(results_file);
    		fout.WriteLine("data set\trho\tEAP\tSD\tMED\tMAP\tlower\tupper\tP");
    		DispMessage dispMessage = new DispMessage();
    		dispMessage.Show();
    		for (r = 1; r <= R; r++)
    		{
    			MCMC_Cat mc = new MCMC_Cat();
    			mc.header_msg = "data set " + r + "/" + R;
    			dispMessage.SetMsg(mc.header_msg);
    			mc.N = N;
    			mc.M = M;
    			mc.NBndry = NBndry;
    			mc.NSimu = NSimu;
    			// Each data set runs on its own copy of the generator state, which mc.Dispose
    			// frees; the state is copied back into stream before that.
    			mc.rn = (RNP2to191*)Module1.@new((uint)sizeof(RNP2to191));
    			*mc.rn = stream;
    			mc.XCat = XCat;
    			// One draw t per subject, then for each item lambda*t plus sigma times a further
    			// draw, cut into categories.
    			for (i = 0; i < N; i++)
    			{
    				Double t = mc.rn->rand_n();
    				for (j = 0; j < M; j++)
    					XCat[i][j] = ConvXtoCat(lambda * t + sigma * mc.rn->rand_n());
    			}
    			// Chains have rows 0..NSimu, and row 0 holds the starting values: T and mu at 0,
    			// Lambda and sgmE at the generating values, C at the settings boundaries.
    			mc.T = new_chain(NSimu, N, 0);
    			mc.mu = new_chain(NSimu, M, 0);
    			mc.Lambda = new_chain(NSimu, M, lambda);
    			mc.sgmE = new_chain(NSimu, M, sigma);
    			mc.C = new_chain(NSimu, NBndry, 0);
    			for (k = 0; k < NBndry; k++)
    				mc.C[0][k] = modelC[k];
    			mc.Rel = new_vec(NSimu + 1, 0);
    			// Proposal SDs start at 0.1 and acceptance counts at 0; adapt rescales and resets
    			// them during burn-in.
    			mc.sd_T = new_vec(N, 0.1);
    			mc.sd_mu = new_vec(M, 0.1);
    			mc.sd_Lambda = new_vec(M, 0.1);
    			mc.sd_sgmE = new_vec(M, 0.1);
    			mc.sd_C = new_vec(NBndry, 0.1);
    			mc.acpt_T = new_ivec(N);
    			mc.acpt_mu = new_ivec(M);
    			mc.acpt_Lambda = new_ivec(M);
    			mc.acpt_sgmE = new_ivec(M);
    			mc.acpt_C = new_ivec(NBndry);
    			
    			// Burn-in updates row 0 in place; every 100 sweeps each SD is rescaled from its
    			// acceptance rate over those sweeps, and ck counts how many changed.
    			for (s = 1; s <= burn_in; s++)
    			{
    				sweep(mc, 0);
    				if (s % 100 == 0)
    				{
    					ck = 0;
    					adapt(mc.sd_T, mc.acpt_T, 0, N, &ck);
    					adapt(mc.sd_mu, mc.acpt_mu, 0, M, &ck);
    					adapt(mc.sd_Lambda, mc.acpt_Lambda, 0, M, &ck);
    					adapt(mc.sd_sgmE, mc.acpt_sgmE, 0, M, &ck);
    					// Only the inner boundaries 1..NBndry-2 are sampled, so only their SDs are
    					// tuned.
    					adapt(mc.sd_C, mc.acpt_C, 1, NBndry - 1, &ck);
    					dispMessage.ShowMessage("burn-in " + s + "/" + burn_in + ", ck " + ck);
    				}
    			}
    			for (s = 1; s <= NSimu; s++)
    			{
    				// Row s starts as a copy of row s-1 and sweep updates it, so row s holds the
    				// state after sweep s.
    				for (i = 0; i < N; i++)
    					mc.T[s][i] = mc.T[s - 1][i];
    				for (j = 0; j < M; j++)
    				{
    					mc.mu[s][j] = mc.mu[s - 1][j];
    					mc.Lambda[s][j] = mc.Lambda[s - 1][j];
    					mc.sgmE[s][j] = mc.sgmE[s - 1][j];
    				}
    				for (k = 0; k < NBndry; k++)
    					mc.C[s][k] = mc.C[s - 1][k];
    				sweep(mc, s);
    				if (s % 100 == 0)
    					dispMessage.ShowMessage("sampling " + s + "/" + NSimu);
    			}
    			
    			// Rel[0] is overwritten by every burn-in sweep, so the summaries use
    			// Rel[1..NSimu]; SD divides by NSimu.
    			Double* d = mc.Rel + 1;
    			Double EAP = 0, SD = 0;
    			for (s = 0; s < NSimu; s++)
    				EAP += d[s];
    			EAP /= NSimu;
    			for (s = 0; s < NSimu; s++)
    				SD += sqr(d[s] - EAP);
    			SD = Math.Sqrt(SD / NSimu);
    			// On the sorted samples, with NSimu = 1000: MED is d[500], lower d[25], upper
    			// d[975]; P is the share of samples not above rho.
    			qSort(d, 0, NSimu - 1);
    			int below = 0;
    			while (check(d, rho, below, NSimu - 1))
    				below++;
    			// MAP: a Gaussian kernel density of the samples at k/1000, k = 0..1000, with
    			// bandwidth 1.06 * SD * NSimu^-0.2; the highest grid point is reported as
    			// k_max/1000.
    			CalcDistri calcDistri = new CalcDistri();
    			calcDistri.Init(1000, 0, 1000, 0, 1, 1.06 * SD * Math.Pow(NSimu, -0.2), d, NSimu, mc.header_msg);
    			calcDistri.do_calc();
    			int k_max = 0;
    			for (k = 1; k <= 1000; k++)
    				if (calcDistri.distri[k] > calcDistri.distri[k_max])
    					k_max = k;
    			calcDistri.Dispose();
    			fout.WriteLine(r + "\t" + rho + "\t" + EAP + "\t" + SD + "\t" + d[NSimu / 2] + "\t" + k_max / 1000.0
    				+ "\t" + d[(int)(0.025 * NSimu)] + "\t" + d[(int)(0.975 * NSimu)] + "\t" + (Double)below / NSimu);
    			fout.Flush();
    			// Keep the advanced generator state for the next data set before mc frees its
    			// copy.
    			stream = *mc.rn;
    			mc.Dispose();
    		}
    		dispMessage.Close();
    		dispMessage.Dispose();
    		fout.Close();
    		for (i = 0; i < N; i++)
    			Module1.delete(XCat[i]);
    		Module1.delete(XCat);
    		Module1.delete(modelC);
    	}
    	
    	/// <summary>
    	/// AllocHGlobal memory is not initialized, so every element is set here.
    	/// </summary>
    	Double* new_vec(int n, Double v)
    	{
    		Double* result = (Double*)Module1.@new((uint)(n * sizeof(Double)));
    		for (int i = 0; i < n; i++)
    			result[i] = v;
    		return result;
    	}
    	
    	int* new_ivec(int n)
    	{
    		int* result = (int*)Module1.@new((uint)(n * sizeof(int)));
    		for (int i = 0; i < n; i++)
    			result[i] = 0;
    		return result;
    	}
    	
    	/// <summary>
    	/// Rows 0..NSimu of n values each, all set to v.
    	/// </summary>
    	Double** new_chain(int NSimu, int n, Double v)
    	{
    		// NSimu + 1 rows, the count MCMC_Cat.clear_me frees.
    		Double** result = (Double**)Module1.@new((uint)((NSimu + 1) * sizeof(Double*)));
    		for (int s = 0; s <= NSimu; s++)
    			result[s] = new_vec(n, v);
    		return result;
    	}
    	
    	/// <summary>
    	/// Multiplies sd[n1..n2-1] by scale_sgm of the acceptance rates of the last 100 sweeps and
    	/// starts their counts again.
    	/// </summary>
    	void adapt(Double* sd, int* acpt, int n1, int n2, int* ck)
    	{
    		for (int k = n1; k < n2; k++)
    		{
    			// acpt[k] counts acceptances since the last reset, so the rate divides by 100
    			// because adapt runs every 100 sweeps.
    			sd[k] *= scale_sgm(acpt[k] / 100.0, ck);
    			acpt[k] = 0;
    		}
    	}
    	
    	/// <summary>
    	/// Standard normal distribution function, from the complementary error function (fractional
    	/// error below 1.2e-7).
    	/// </summary>
    	Double pnorm(Double x)
    	{
    		// For x < 0 the result is erfc(|x|/√2)/2, else 1 minus it; at x = 0 the series gives
    		// erfc near 1 and the result 0.5.
    		Double z = Math.Abs(x) / Math.Sqrt(2);
    		Double t = 1 / (1 + 0.5 * z);
    		Double erfc = t * Math.Exp(-z * z - 1.26551223 + t * (1.00002368 + t * (0.37409196 + t * (0.09678418
    			+ t * (-0.18628806 + t * (0.27886807 + t * (-1.13520398 + t * (1.48851587 + t * (-0.82215223 + t * 0.17087277)))))))));
    		return x < 0 ? erfc / 2 : 1 - erfc / 2;
    	}
    	
    	/// <summary>
    	/// Log likelihood of the responses of subjects i1..i2-1 to items j1..j2-1 under row s.
    	/// </summary>
    	Double log_lik(MCMC_Cat mc, int s, int i1, int i2, int j1, int j2)
    	{
    		Double result = 0;
    		Double* C = mc.C[s];
    		for (int i = i1; i < i2; i++)
    		{
    			for (int j = j1; j < j2; j++)
    			{
    				int x = mc.XCat[i][j];
    				Double m = mc.mu[s][j] + mc.Lambda[s][j] * mc.T[s][i];
    				// Category x covers (C[x-2], C[x-1]]; the lowest has no lower bound and the
    				// highest no upper bound, and both ends are standardized by the item's mean
    				// and error SD.
    				Double lo = x > 1 ? (C[x - 2] - m) / mc.sgmE[s][j] : Double.NegativeInfinity;
    				Double hi = x <= mc.NBndry ? (C[x - 1] - m) / mc.sgmE[s][j] : Double.PositiveInfinity;
    				// Above the mean the upper tails keep their precision.
    				result += Math.Log(lo > 0 ? pnorm(-lo) - pnorm(-hi) : pnorm(hi) - pnorm(lo));
    			}
    		}
    		return result;
    	}
    	
    	/// <summary>
    	/// Metropolis step for *x within (lo, hi), with a N(0,1) prior when normal_prior, else flat.
    	/// </summary>
    	void mh_step(MCMC_Cat mc, int s, Double* x, Double sd, int* acpt, bool normal_prior, Double lo, Double hi,
    		int i1, int i2, int j1, int j2)
    	{
    		Double old = *x;
    		// Only the subjects and items this parameter touches enter, since the rest cancels in
    		// the acceptance ratio.
    		Double lp = log_lik(mc, s, i1, i2, j1, j2) - (normal_prior ? sqr(old) / 2 : 0);
    		*x = old + sd * mc.rn->rand_n();
    		// A proposal outside (lo, hi) is rejected before any likelihood is computed; rejection
    		// restores the old value.
    		if (*x > lo && *x < hi
    			&& Math.Log(mc.rn->rand_u()) < log_lik(mc, s, i1, i2, j1, j2) - (normal_prior ? sqr(*x) / 2 : 0) - lp)
    			(*acpt)++;
    		else
    			*x = old;
    	}
    	
    	/// <summary>
    	/// One sweep over row s: each T_i, then each item's mu, Lambda and sgmE, then the boundaries
    	/// between the fixed first and last; then Rel[s].
    	/// </summary>
    	void sweep(MCMC_Cat mc, int s)
    	{
    		Double inf = Double.PositiveInfinity;
    		int i, j, k;
    		// Each T_i uses only subject i's responses, each item parameter only column j, and
    		// each boundary all responses.
    		for (i = 0; i < mc.N; i++)
    			mh_step(mc, s, mc.T[s] + i, mc.sd_T[i], mc.acpt_T + i, true, -inf, inf, i, i + 1, 0, mc.M);
    		for (j = 0; j < mc.M; j++)
    		{
    			mh_step(mc, s, mc.mu[s] + j, mc.sd_mu[j], mc.acpt_mu + j, true, -inf, inf, 0, mc.N, j, j + 1);
    			mh_step(mc, s, mc.Lambda[s] + j, mc.sd_Lambda[j], mc.acpt_Lambda + j, true, -inf, inf, 0, mc.N, j, j + 1);
    			mh_step(mc, s, mc.sgmE[s] + j, mc.sd_sgmE[j], mc.acpt_sgmE + j, false, 0, inf, 0, mc.N, j, j + 1);
    		}
    		// Each inner boundary stays between its neighbours, which keeps the boundaries
    		// ordered; C[0] and C[NBndry-1] keep their settings values.
    		for (k = 1; k < mc.NBndry - 1; k++)
    			mh_step(mc, s, mc.C[s] + k, mc.sd_C[k], mc.acpt_C + k, false, mc.C[s][k - 1], mc.C[s][k + 1], 0, mc.N, 0, mc.M);
    		Double sum_L = 0, sum_E = 0;
    		for (j = 0; j < mc.M; j++)
    		{
    			sum_L += mc.Lambda[s][j];
    			sum_E += sqr(mc.sgmE[s][j]);
    		}
    		// Same form as rho, computed from the sampled loadings and error SDs.
    		mc.Rel[s] = sqr(sum_L) / (sqr(sum_L) + sum_E);
    	}
    	
    	void buttonClose_Click(Object sender, EventArgs e)
    	{
    		Close();
    	}
    }
}

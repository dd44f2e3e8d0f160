using System;

using ImageGear.Core;

namespace ImageGear.Processing
{
	/// <summary>
	/// A dense matrix of doubles, used to build camera colour matrices.
	/// </summary>
	public class IGDoubleMatrix
	{
		/// <summary>
		/// Pivots smaller than this count as zero, so the matrix is treated as singular.
		/// </summary>
		private const double SingularLimit = 1e-12;

		private double[,] m_values;

		/// <summary>
		/// Creates a matrix holding a copy of <paramref name="values"/> (rows by columns).
		/// </summary>
		public IGDoubleMatrix(double[,] values)
		{
			if (values == null)
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "values");
			m_values = (double[,])values.Clone();
		}

		/// <summary>
		/// Creates a matrix of <paramref name="rows"/> by <paramref name="cols"/> zeros.
		/// </summary>
		public static IGDoubleMatrix CreateDefault(int rows, int cols)
		{
			if (rows < 1 || cols < 1)
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "rows, cols");
			return new IGDoubleMatrix(new double[rows, cols]);
		}

		/// <summary>
		/// Returns the matrix's own storage (not a copy): writing to it changes the matrix.
		/// </summary>
		public double[,] GetValues()
		{
			return m_values;
		}

		public int GetRowCount()
		{
			return m_values.GetLength(0);
		}

		public int GetColCount()
		{
			return m_values.GetLength(1);
		}

		public IGDoubleMatrix Clone()
		{
			return new IGDoubleMatrix(m_values);
		}

		/// <summary>
		/// Multiplies every element by <paramref name="factor"/> in place.
		/// </summary>
		public void Scale(double factor)
		{
			int rows = GetRowCount(), cols = GetColCount();
			for (int i = 0; i < rows; i++)
				for (int j = 0; j < cols; j++)
					m_values[i, j] *= factor;
		}

		/// <summary>
		/// Returns the inverse of a square matrix (Gauss-Jordan elimination with partial pivoting).
		/// A matrix that is not square, or is singular, gives PARAMETER_HAS_INVALID_VALUE.
		/// </summary>
		public IGDoubleMatrix Inverse()
		{
			int n = GetRowCount();
			if (n != GetColCount())
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "matrix is not square");

			double[,] a = (double[,])m_values.Clone();
			double[,] inv = new double[n, n];
			for (int i = 0; i < n; i++)
				inv[i, i] = 1.0;

			for (int col = 0; col < n; col++)
			{
				int pivot = col;
				for (int r = col + 1; r < n; r++)
					if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col]))
						pivot = r;
				if (Math.Abs(a[pivot, col]) < SingularLimit)
					ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "matrix is singular");
				if (pivot != col)
				{
					SwapRows(a, pivot, col);
					SwapRows(inv, pivot, col);
				}

				double p = a[col, col];
				for (int j = 0; j < n; j++)
				{
					a[col, j] /= p;
					inv[col, j] /= p;
				}

				for (int r = 0; r < n; r++)
				{
					if (r == col)
						continue;
					double f = a[r, col];
					if (f == 0.0)
						continue;
					for (int j = 0; j < n; j++)
					{
						a[r, j] -= f * a[col, j];
						inv[r, j] -= f * inv[col, j];
					}
				}
			}
			return new IGDoubleMatrix(inv);
		}

		/// <summary>
		/// Returns the Moore-Penrose pseudo-inverse of a matrix of full rank: (AᵀA)⁻¹Aᵀ when it has
		/// at least as many rows as columns, Aᵀ(AAᵀ)⁻¹ otherwise. For a square matrix this is the
		/// inverse.
		/// </summary>
		public IGDoubleMatrix PseudoInverse()
		{
			IGDoubleMatrix t = Transpose();
			if (GetRowCount() >= GetColCount())
				return (t * this).Inverse() * t;
			return t * (this * t).Inverse();
		}

		private IGDoubleMatrix Transpose()
		{
			int rows = GetRowCount(), cols = GetColCount();
			double[,] t = new double[cols, rows];
			for (int i = 0; i < rows; i++)
				for (int j = 0; j < cols; j++)
					t[j, i] = m_values[i, j];
			return new IGDoubleMatrix(t);
		}

		private static void SwapRows(double[,] a, int r1, int r2)
		{
			int cols = a.GetLength(1);
			for (int j = 0; j < cols; j++)
			{
				double tmp = a[r1, j];
				a[r1, j] = a[r2, j];
				a[r2, j] = tmp;
			}
		}

		/// <summary>
		/// Matrix product; the columns of <paramref name="a"/> must match the rows of <paramref name="b"/>.
		/// </summary>
		public static IGDoubleMatrix operator *(IGDoubleMatrix a, IGDoubleMatrix b)
		{
			int rows = a.GetRowCount(), inner = a.GetColCount(), cols = b.GetColCount();
			if (inner != b.GetRowCount())
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "matrix sizes do not match");
			double[,] r = new double[rows, cols];
			for (int i = 0; i < rows; i++)
				for (int j = 0; j < cols; j++)
				{
					double sum = 0.0;
					for (int k = 0; k < inner; k++)
						sum += a.m_values[i, k] * b.m_values[k, j];
					r[i, j] = sum;
				}
			return new IGDoubleMatrix(r);
		}

		/// <summary>
		/// Product of the matrix and a column vector with as many elements as the matrix has columns.
		/// </summary>
		public static double[] operator *(IGDoubleMatrix a, double[] v)
		{
			int rows = a.GetRowCount(), cols = a.GetColCount();
			if (v == null || v.Length != cols)
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "vector size does not match");
			double[] r = new double[rows];
			for (int i = 0; i < rows; i++)
			{
				double sum = 0.0;
				for (int k = 0; k < cols; k++)
					sum += a.m_values[i, k] * v[k];
				r[i] = sum;
			}
			return r;
		}

		/// <summary>
		/// Returns a new matrix with every element multiplied by <paramref name="factor"/>.
		/// </summary>
		public static IGDoubleMatrix operator *(IGDoubleMatrix a, double factor)
		{
			IGDoubleMatrix r = a.Clone();
			r.Scale(factor);
			return r;
		}

		/// <summary>
		/// Element-wise sum of two matrices of the same size.
		/// </summary>
		public static IGDoubleMatrix operator +(IGDoubleMatrix a, IGDoubleMatrix b)
		{
			int rows = a.GetRowCount(), cols = a.GetColCount();
			if (rows != b.GetRowCount() || cols != b.GetColCount())
				ImGearException.ThrowError(ImGearErrorCodes.PARAMETER_HAS_INVALID_VALUE, "matrix sizes do not match");
			double[,] r = new double[rows, cols];
			for (int i = 0; i < rows; i++)
				for (int j = 0; j < cols; j++)
					r[i, j] = a.m_values[i, j] + b.m_values[i, j];
			return new IGDoubleMatrix(r);
		}
	}
}

/*
 * Dense matrix algebra on double[,]: product, transpose and a Gauss-Jordan inverse, each building
 * a new array and leaving its arguments unchanged.
 */
namespace CalculadoraMatrices
{
	public class Matriz
	{
		public static double[,] ProductoMatrices(double[,] a, double[,] b)
		{
			// k runs over a's columns, so b needs that many rows; with a's row {1,2,3} and b's
			// column {7,9,11}, cell [0,0] is 7+18+33 = 58.
			double[,] producto = new double[a.GetLength(0), b.GetLength(1)];
			for (int i = 0; i < a.GetLength(0); i++)
				for (int j = 0; j < b.GetLength(1); j++)
					for (int k = 0; k < a.GetLength(1); k++)
						producto[i, j] += a[i, k] * b[k, j];
			return producto;
		}

		public static double[,] Transpuesta(double[,] a)
		{
			double[,] transpuesta = new double[a.GetLength(1), a.GetLength(0)];
			for (int i = 0; i < a.GetLength(0); i++)
				for (int j = 0; j < a.GetLength(1); j++)
					transpuesta[j, i] = a[i, j];
			return transpuesta;
		}

		// Gauss-Jordan: las operaciones que llevan a a la identidad llevan la identidad a la inversa.
		public static double[,] Inversa(double[,] a)
		{
			int n = a.GetLength(0);
			double[,] m = (double[,])a.Clone();
			double[,] inversa = new double[n, n];
			for (int i = 0; i < n; i++)
				inversa[i, i] = 1;
			for (int col = 0; col < n; col++)
			{
				// Un pivote cero se cambia por el de una fila inferior.
				for (int fila = col + 1; fila < n && m[col, col] == 0; fila++)
					for (int j = 0; j < n; j++)
					{
						// Whole rows swap in m and inversa together, keeping the operations
						// paired; the test matrix's row 0 starts with 0 and trades with row 1.
						double t = m[col, j];
						m[col, j] = m[fila, j];
						m[fila, j] = t;
						t = inversa[col, j];
						inversa[col, j] = inversa[fila, j];
						inversa[fila, j] = t;
					}
				double pivote = m[col, col];
				for (int j = 0; j < n; j++)
				{
					m[col, j] /= pivote;
					inversa[col, j] /= pivote;
				}
				for (int i = 0; i < n; i++)
				{
					// Read before row i changes; rows above col are cleared too, so m reaches the
					// identity without back-substitution.
					double factor = m[i, col];
					if (i != col)
						for (int j = 0; j < n; j++)
						{
							m[i, j] -= factor * m[col, j];
							inversa[i, j] -= factor * inversa[col, j];
						}
				}
			}
			return inversa;
		}
	}
}

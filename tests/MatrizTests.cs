/*
 * Checks the matrix routines on small fixed inputs: exact products and transposes, and an inverse
 * through a times its inverse.
 */
using CalculadoraMatrices;
using Xunit;

public class MatrizTests
{
	[Fact]
	public void ProductoYTranspuesta()
	{
		double[,] a = { { 1, 2, 3 }, { 4, 5, 6 } };
		double[,] b = { { 7, 8 }, { 9, 10 }, { 11, 12 } };
		Assert.Equal(new double[,] { { 58, 64 }, { 139, 154 } }, Matriz.ProductoMatrices(a, b));
		Assert.Equal(new double[,] { { 1, 4 }, { 2, 5 }, { 3, 6 } }, Matriz.Transpuesta(a));
	}

	[Fact]
	public void InversaConPrimerPivoteCero()
	{
		double[,] a = { { 0, 2, 1 }, { 1, 1, 0 }, { 3, 0, 1 } };
		// Row 0 starts with 0, so Inversa must swap rows before dividing.
		double[,] identidad = Matriz.ProductoMatrices(a, Matriz.Inversa(a));
		for (int i = 0; i < 3; i++)
			for (int j = 0; j < 3; j++)
				Assert.Equal(i == j ? 1 : 0, identidad[i, j], 9);
	}
}

/*
 * Drives the example scene with Escena commands against a NodoSensor.Servidor replaying fixed
 * readings over UDP, then checks the Console log, the dropdown entries and the segments in
 * Player.Lines. Correr swaps Console's writer before the scene starts, and the scene outlives
 * Correr, so assertions look it up afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NodoSensor;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Los nodos de prueba escuchan en el puerto 8888: una prueba cada vez.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TrabajosTests
{
	/// <summary>
	/// Six orientations, one axis at +1 or −1 g each; node 3's accelerometer readings are built
	/// from these rows, and calibration must return them in this order.
	/// </summary>
	static double[,] accelBase = { { 1, 0, 0 }, { -1, 0, 0 }, { 0, 1, 0 }, { 0, -1, 0 }, { 0, 0, 1 }, { 0, 0, -1 } };

	// El nodo 1 solo tiene giróscopo; el nodo 3, los tres sensores. Su acelerómetro da, en cada posición,
	// 1000, 900 y 1100 por g más un desvío de 20, -30 y 50.
	static string[] lecturas = new[] { "1 1 100 200 300", "1 1 300 400 500",
		"3 1 10 20 30", "3 1 20 40 -30", "3 1 30 0 0",
		"3 2 300 -120 40", "3 2 -200 80 -60", "3 2 50 250 140" }
		.Concat(Enumerable.Range(0, 6).Select(p => "3 0 " + (1000 * accelBase[p, 0] + 20) + " " + (900 * accelBase[p, 1] - 30) + " " + (1100 * accelBase[p, 2] + 50)))
		.ToArray();

	// Corre los comandos en la escena del ejemplo, con los nodos de las lecturas dadas, y devuelve lo registrado.
	static string Correr(string[] lecturas, params string[] comandos)
	{
		StringWriter registro = new StringWriter();
		Console.SetOut(registro);
		// A using on null is allowed and gives a run with no node answering; disposing closes the
		// socket before the next test.
		using (lecturas == null ? null : new Servidor(lecturas))
		{
			Escena.Construir();
			foreach (string comando in comandos)
				Escena.Ejecutar(comando);
		}
		return registro.ToString();
	}

	[Fact]
	public void InicioOcultaElTextoDelAcelerometro()
	{
		Escena.Construir();
		Assert.False(Escena.Buscar<Text>("textoAccel").enabled);
	}

	[Fact]
	public void ConectarDaUnaEntradaPorNodo()
	{
		Correr(lecturas, "ip 127.0.0.1", "conectar");
		// Node numbers come back in the order they first appear in the readings, 1 then 3.
		Assert.Equal(new[] { "Nodo 1", "Nodo 3" }, Escena.Buscar<Dropdown>("dropNodos").options.Select(o => o.text));

		Assert.Contains("Exception: ", Correr(null, "ip 127.0.0.1", "conectar"));
		Assert.Empty(Escena.Buscar<Dropdown>("dropNodos").options);
	}

	[Fact]
	public void GiroscopioPromediaElNodoElegido()
	{
		// La entrada 1 es el nodo 3, y su giróscopo se pide con ':' (código 10).
		string registro = Correr(lecturas, "ip 127.0.0.1", "conectar", "elegir 1", "muestras 3", "gyro");
		// Code 10 cycles (10,20,30), (20,40,−30), (30,0,0); three samples average to (20,20,0).
		Assert.Contains("gx= 20\tgy= 20\tgz= 0", registro);
		Assert.Contains("Tiempo de calibración: ", registro);
	}

	[Fact]
	public void MuestrasInvalidasYBotonesAntesDeConectar()
	{
		Assert.DoesNotContain("Tiempo de calibración", Correr(lecturas, "muestras 3", "gyro", "mag", "accel"));
		Assert.False(Escena.Buscar<Text>("textoAccel").enabled);

		string registro = Correr(lecturas, "ip 127.0.0.1", "conectar", "elegir 1", "muestras 3", "gyro", "muestras abc", "gyro");
		Assert.Contains("Entrada invalida::: ", registro);
		// The second press still prints that average, so the invalid entry does not block it.
		Assert.Equal(2, registro.Split("gx= 20\tgy= 20\tgz= 0").Length - 1);
	}

	[Fact]
	public void AcelerometroSeCalibraConSeisPosiciones()
	{
		// Each space takes the node's next accelerometer reading, so position k gets row k of
		// accelBase scaled and shifted.
		List<string> comandos = new List<string> { "ip 127.0.0.1", "conectar", "elegir 1", "muestras 1", "accel", "izquierda", "espacio" };
		for (int posicion = 1; posicion < 6; posicion++)
			comandos.AddRange(new[] { "derecha", "espacio" });
		comandos.Add("ctrl");
		string[] registro = Correr(lecturas, comandos.ToArray()).Trim().Split('\n');

		Assert.Contains("Posicion configurada como: 0", registro);
		Assert.Contains("ax= 1020\tay= -30\taz= 50", registro);
		// Positions 0 and 1 read x as 1020 and −980, which must come back as 1 and −1.
		double[] calibrados = registro.TakeLast(18).Select(double.Parse).ToArray();
		for (int i = 0; i < 18; i++)
			Assert.Equal(accelBase[i / 3, i % 3], calibrados[i], 0.01);
	}

	[Fact]
	public void PosicionTomadaDosVecesPromediaLaUltima()
	{
		string registro = Correr(lecturas, "ip 127.0.0.1", "conectar", "elegir 1", "muestras 1", "accel", "espacio", "espacio");
		// The second take reports −980 alone, not its mean with 1020.
		Assert.Contains("ax= -980\tay= -30\taz= 50", registro);

		// Espacio otra vez mientras corre la toma: cada toma promedia solo sus propias lecturas.
		using (new Servidor(lecturas))
		{
			Correr(null, "ip 127.0.0.1", "conectar", "elegir 1", "muestras 2", "accel");
			StringWriter segunda = new StringWriter();
			Console.SetOut(segunda);
			Player.PressKey(KeyCode.Space);
			Player.Frame();
			Escena.Ejecutar("espacio");
			// The node hands out readings in turn, so the first take averages positions 0 and 2,
			// (1020+20)/2 = 520, (−30+870)/2 = 420; the second 1 and 3, (−980+20)/2 = −480,
			// (−30−930)/2 = −480.
			Assert.Contains("ax= 520\tay= 420\taz= 50", segunda.ToString());
			Assert.Contains("ax= -480\tay= -480\taz= 50", segunda.ToString());
		}
	}

	[Fact]
	public void SinElegirSePideElNodoMostrado()
	{
		// Without elegir the dropdown stays at 0, Nodo 1, whose code 4 averages (100,200,300) and
		// (300,400,500).
		Assert.Contains("gx= 200\tgy= 300\tgz= 400", Correr(lecturas, "ip 127.0.0.1", "conectar", "muestras 2", "gyro"));
	}

	[Fact]
	public void MagnetometroCentraCadaPlanoEnSuPanel()
	{
		Correr(lecturas, "ip 127.0.0.1", "conectar", "elegir 1", "muestras 3", "mag");
		Color[] colores = { Color.red, Color.green, Color.blue };
		for (int plano = 0; plano < 3; plano++)
		{
			Vector3[] puntos = Player.Lines.Where(l => l.color.Equals(colores[plano])).SelectMany(l => new[] { l.from, l.to }).ToArray();
			Assert.NotEmpty(puntos);
			// Construir puts the x, y and z panels at x = −6, 0 and 6, all at y = 0.
			Assert.Equal(6 * (plano - 1), (puntos.Min(p => p.x) + puntos.Max(p => p.x)) / 2, 0.001);
			Assert.Equal(0, (puntos.Min(p => p.y) + puntos.Max(p => p.y)) / 2, 0.001);
		}
	}

	[Fact]
	public void GraficaConVentanaYSinMaterial()
	{
		// Cinco lecturas de x: 10, 20, 30, 10, 20; la última, 20, a la derecha del panel de x (-6 ± 2.5), a
		// 20 * 4 / (2 * 30) sobre su centro.
		Correr(lecturas, "ip 127.0.0.1", "conectar", "elegir 1", "muestras 5", "gyro", "ventana 3");
		Vector3 ultimo = Player.Lines.Last(l => l.color.Equals(Color.red)).to;
		Assert.Equal(-3.5, ultimo.x, 0.001);
		Assert.Equal(4f / 3, ultimo.y, 0.001);

		StringWriter registro = new StringWriter();
		Console.SetOut(registro);
		// A fresh scene with no material; Frame clears Player.Lines first, so any drawing would
		// show.
		Escena.Construir().mat = null;
		Player.Frame();
		Assert.Contains("Please Assign a material on the inspector", registro.ToString());
		Assert.Empty(Player.Lines);
	}
}

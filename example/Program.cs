// The start: it does the Unity player's part and no more. It builds the scene that LeerSensoresWithOutPanels
// looks up by tag, puts the script on its camera and turns each typed command into what the user does.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

Escena.Construir();
for (string linea; (linea = Console.ReadLine()) != null; )
	Escena.Ejecutar(linea);

public static class Escena
{
	public static LeerSensoresWithOutPanels Construir()
	{
		Player.Clear();
		Crear<Button>("btnConectar");
		Crear<Dropdown>("dropNodos");
		Crear<Button>("btnCalibrarGyro");
		Crear<Button>("btnCalibrarAccel");
		Crear<Button>("btnCalibrarMag");
		Crear<InputField>("editTextMuestras");
		Crear<Text>("textoAccel");
		Crear<InputField>("editTextIP");
		string[] paneles = { "cubex", "cubey", "cubez" };
		for (int i = 0; i < 3; i++)
		{
			GameObject panel = new GameObject(paneles[i]);
			panel.tag = paneles[i];
			panel.transform.position = new Vector3(6 * (i - 1), 0, 0);
			panel.transform.localScale = new Vector3(5, 4, 1);
		}
		LeerSensoresWithOutPanels script = Crear<LeerSensoresWithOutPanels>("MainCamera");
		script.mat = new Material();
		Player.Frame();
		return script;
	}

	static T Crear<T>(string etiqueta) where T : Component, new()
	{
		GameObject objeto = new GameObject(etiqueta);
		objeto.tag = etiqueta;
		return objeto.AddComponent<T>();
	}

	public static T Buscar<T>(string etiqueta)
	{
		return GameObject.FindGameObjectWithTag(etiqueta).GetComponent<T>();
	}

	// Un comando por línea; después corren los frames hasta que no queda corrutina, y uno más.
	public static void Ejecutar(string linea)
	{
		string[] partes = linea.Trim().Split(' ', 2);
		string valor = partes.Length > 1 ? partes[1] : "";
		switch (partes[0])
		{
			case "ip": Buscar<InputField>("editTextIP").text = valor; break;
			case "muestras": Buscar<InputField>("editTextMuestras").text = valor; break;
			case "conectar": Buscar<Button>("btnConectar").onClick.Invoke(); break;
			case "gyro": Buscar<Button>("btnCalibrarGyro").onClick.Invoke(); break;
			case "accel": Buscar<Button>("btnCalibrarAccel").onClick.Invoke(); break;
			case "mag": Buscar<Button>("btnCalibrarMag").onClick.Invoke(); break;
			case "elegir": Buscar<Dropdown>("dropNodos").value = int.Parse(valor); break;
			case "espacio": Player.PressKey(KeyCode.Space); break;
			case "derecha": Player.PressKey(KeyCode.RightArrow); break;
			case "izquierda": Player.PressKey(KeyCode.LeftArrow); break;
			case "ctrl": Player.PressKey(KeyCode.RightControl); break;
			case "ventana": Buscar<LeerSensoresWithOutPanels>("MainCamera").nMuestrasVentana = int.Parse(valor); break;
			case "svg": EscribirSvg(valor); return;
			default: Console.WriteLine("Comando desconocido: " + linea); return;
		}
		do
			Player.Frame();
		while (Player.Coroutines > 0);
		Player.Frame();
	}

	// Los segmentos del último frame, cada uno en su color, con y hacia arriba como en la escena.
	static void EscribirSvg(string fichero)
	{
		StringBuilder svg = new StringBuilder("<svg xmlns=\"http://www.w3.org/2000/svg\" viewBox=\"-9 -3 18 6\">\n<rect x=\"-9\" y=\"-3\" width=\"18\" height=\"6\"/>\n<g transform=\"scale(1,-1)\" stroke-width=\"0.02\">\n");
		foreach ((Vector3 desde, Vector3 hasta, Color color) in Player.Lines)
			svg.AppendFormat(CultureInfo.InvariantCulture, "<line x1=\"{0}\" y1=\"{1}\" x2=\"{2}\" y2=\"{3}\" stroke=\"rgb({4},{5},{6})\"/>\n",
				desde.x, desde.y, hasta.x, hasta.y, color.r * 255, color.g * 255, color.b * 255);
		File.WriteAllText(fichero, svg.Append("</g>\n</svg>\n").ToString());
	}
}

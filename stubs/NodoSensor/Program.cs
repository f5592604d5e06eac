// Stand-in for the sensor nodes, a device that cannot run here. It answers on UDP 127.0.0.1:8888 as the nodes
// do, replaying the readings of a file, one a line: "nodo sensor x y z".
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using (new NodoSensor.Servidor(File.ReadAllLines(args[0])))
{
	Console.WriteLine("Nodos en 127.0.0.1:8888; Ctrl+C para terminar.");
	Thread.Sleep(Timeout.Infinite);
}

namespace NodoSensor
{
	public class Servidor : IDisposable
	{
		UdpClient udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 8888));
		List<byte> nodos = new List<byte>();
		// Las respuestas de cada código de petición (3*nodo+sensor), en el orden del fichero.
		Dictionary<int, List<byte[]>> lecturas = new Dictionary<int, List<byte[]>>();
		Dictionary<int, int> siguiente = new Dictionary<int, int>();

		public Servidor(string[] lineas)
		{
			foreach (string linea in lineas)
			{
				string[] campos = linea.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				byte nodo = byte.Parse(campos[0]);
				int codigo = nodo * 3 + int.Parse(campos[1]);
				if (!nodos.Contains(nodo))
					nodos.Add(nodo);
				// X, Y y Z, cada uno un entero de 16 bits con signo, big-endian.
				byte[] respuesta = new byte[6];
				for (int i = 0; i < 3; i++)
					BinaryPrimitives.WriteInt16BigEndian(respuesta.AsSpan(2 * i), short.Parse(campos[2 + i]));
				lecturas.TryAdd(codigo, new List<byte[]>());
				lecturas[codigo].Add(respuesta);
			}
			new Thread(Atender) { IsBackground = true }.Start();
		}

		void Atender()
		{
			IPEndPoint cliente = new IPEndPoint(IPAddress.Any, 0);
			try
			{
				while (true)
				{
					string peticion = Encoding.ASCII.GetString(udp.Receive(ref cliente));
					if (peticion == "s")
					{
						udp.Send(nodos.ToArray(), nodos.Count, cliente);
						continue;
					}
					// Un código es un carácter: los 10 y 11 llegan como ':' y ';', los que siguen a '9'.
					int codigo = peticion.Length == 1 ? peticion[0] - '0' : -1;
					if (!lecturas.ContainsKey(codigo))
						continue;
					siguiente.TryGetValue(codigo, out int i);
					udp.Send(lecturas[codigo][i], 6, cliente);
					siguiente[codigo] = (i + 1) % lecturas[codigo].Count;
				}
			}
			catch (Exception)
			{
				// Dispose cierra el socket y termina la espera.
			}
		}

		public void Dispose()
		{
			udp.Close();
		}
	}
}

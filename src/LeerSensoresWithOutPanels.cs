/*
 * Polls three-axis inertial sensors over UDP, plots their samples with GL lines and produces
 * calibration data for the accelerometer, gyroscope and magnetometer. The connect button opens the
 * socket and fills the node dropdown. The calibration buttons choose the sensor and either start a
 * sampling coroutine (gyro, mag) or prepare the accelerometer buffer. For the accelerometer, Space
 * samples one of six positions chosen with the arrow keys, and Right Control fits the calibration.
 * Each coroutine fetches one sample per frame through LeerDatos into the shared Sensores,
 * positions, maximos, minimos and contadorMuestras fields, which OnPostRender reads every frame to
 * draw. After a run, clearUdp drains late replies so the next request is not paired with an old
 * answer.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System;
using System.Text;
using UnityEngine.UI;
using CalculadoraMatrices;



public class LeerSensoresWithOutPanels : MonoBehaviour {

	Byte[] sendBytes;
    

	/// <summary>
	/// Not bound to a host until BtnConectarEvent calls Connect; the Send calls without an endpoint
	/// depend on that.
	/// </summary>
	UdpClient udpClient = new UdpClient();
	public string ip = "192.168.0.24";
    Button btnConectar;
    Dropdown dropNodos;
    Button btnGyro;
    Button btnAccel;
    Button btnMag;
    InputField editTextMuestras;
    InputField editTextIP;
    Text textoAccelerometro;    
    /// <summary>
    /// Node numbers from the reply to the "s" request, indexed by dropdown position; it holds four
    /// entries.
    /// </summary>
    int[] sensoresActivos = new int[4];
    /// <summary>
    /// sensor 0, 1 and 2 select accelerometer, gyro and magnetometer, both in the request code and
    /// in how OnPostRender draws; nodo is the node number picked in the dropdown.
    /// </summary>
    public int nodo = 0, sensor = 0;
    /// <summary>
    /// Samples per calibration run, parsed from the input field; it keeps its previous value when
    /// the text does not parse.
    /// </summary>
    short numMuestras = 0;
    /// <summary>
    /// Width of the time plot in samples; 0 means the whole run, numMuestras.
    /// </summary>
    public int nMuestrasVentana = 0;

    /// <summary>
    /// numMuestras x 3 raw samples of the current run, reallocated by each coroutine.
    /// </summary>
    float[,] positions;
    public Color[] colores = new Color[3];
    GameObject[] Panels = new GameObject[3];
    public Material mat;
    /// <summary>
    /// Last decoded sample, one signed 16-bit value per axis; left unchanged when a read fails.
    /// </summary>
    short[] Sensores = new short[3];
    /// <summary>
    /// Per-axis extremes of the current run, used to scale the plots.
    /// </summary>
    int[] maximos = new int[3];
    int[] minimos = new int[3];
    float[] scale = new float[3];
    float[] scalex = new float[3];
    float[] scaley = new float[3];
    /// <summary>
    /// init is each panel's lower-left corner at one unit less z; size is the panel's localScale,
    /// used as its width and height.
    /// </summary>
    Vector3[] init = new Vector3[3], size = new Vector3[3];
    /// <summary>
    /// Index of the newest stored sample; drawing covers samples 0 through this index.
    /// </summary>
    int contadorMuestras = 0;
    /// <summary>
    /// Accelerometer position 0..5, selecting row block axisActive*3 in accelData and
    /// accelDataProm.
    /// </summary>
    int axisActive = 0;
    /// <summary>
    /// Per-position averages: 6 positions x 3 axes.
    /// </summary>
    double[] accelDataProm = new double[18];
    /// <summary>
    /// X is the 4 x 3 result of calibrarAccelerometros: rows 0-2 multiply the raw axes and row 3 is
    /// added as an offset.
    /// </summary>
    double[,] accelData, Wf, Y, Ybase=new double[6,3], X=new double[4,3];

    

    // Use this for initialization

    void Start(){

        // The frame rate caps the sampling rate, since each coroutine takes one sample per frame;
        // with vsync off the 240 target applies.
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 240;
        bindUI();
        bindGraphs();
        
        btnConectar.onClick.AddListener(()=> { BtnConectarEvent(); });
        dropNodos.onValueChanged.AddListener(delegate {
            DropdownValueChanged();
        });
        btnAccel.onClick.AddListener(()=> { BtnCalibrarAccelEvent(); });
        btnGyro.onClick.AddListener(() => { BtnCalibrarGyroEvent(); });
        btnMag.onClick.AddListener(() => { BtnCalibrarMagEvent(); });

    }

    // Update is called once per frame
    void Update () {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // Sampling needs accelerometer mode and the buffer allocated by BtnCalibrarAccelEvent.
            if (sensor == 0 && accelData != null)
            {
                StartCoroutine("accelCalibration");
                Debug.Log("Comienza toma de datos Accelerometro para posicion: " + axisActive);
            }
        }

        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            
            // Positions stay within 0..5, the six target directions of the fit.
            if (axisActive < 5)
                axisActive++;
            Debug.Log("Posicion configurada como: " + axisActive);
        }

        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            if(axisActive>0)
                axisActive--;
            Debug.Log("Posicion configurada como: " + axisActive); 
        }

        if (Input.GetKeyDown(KeyCode.RightControl))
        {
            Debug.Log("Calibrando Acelerómetros");
            // The fit uses whatever accelData holds, so every position should be sampled first;
            // unsampled rows are zeros.
            calibrarAccelerometros();
        }
    }

    void OnDestroy()
    {
        udpClient.Close();
    }


    void LeerDatos(int nodo,int sensor){
        

        // Any failure, a timeout or a short reply, is ignored and Sensores keeps the previous
        // sample, which the caller then stores again.
        try{
            // Request code is node times three plus sensor, so node 2 gyro sends 7.
            int RCID = nodo * 3 + sensor;
            string RCIDString = "" + RCID;
            // Codes 10 and 11 are sent as the characters that follow '9' in ASCII, keeping one
            // character per code; node 3 gyro, code 10, sends ':'.
            if (RCID == 10) RCIDString = ":";
            if (RCID == 11) RCIDString = ";";

            sendBytes = Encoding.ASCII.GetBytes(RCIDString);
 
            // Goes to the endpoint set by Connect; the 30 ms receive timeout bounds the wait for
            // the reply.
            udpClient.Send(sendBytes, sendBytes.Length);
            //IPEndPoint object will allow us to read datagrams sent from any source.
            IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);

            // Blocks until a message returns on this socket from a remote host.
            Byte[] receiveBytes = udpClient.Receive(ref RemoteIpEndPoint);
            for (int i = 0; i < Sensores.Length; i++)
            {
                // Each axis is two bytes, high byte first, cast to a signed short: bytes 0xFF,
                // 0x38 give -200.
                Sensores[i] = (short)(receiveBytes[2 * i] << 8 | receiveBytes[2 * i + 1]);
            }


        }
        catch(Exception){

        }
    }

    void cargarSensores()
    {
        try
        {

            // The "s" request asks for the node list; each byte of the reply is one node number.
            sendBytes = Encoding.ASCII.GetBytes("s");

            udpClient.Send(sendBytes, sendBytes.Length);
            //IPEndPoint object will allow us to read datagrams sent from any source.
            IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);

            // Blocks until a message returns on this socket from a remote host.
            Byte[] receiveBytes = udpClient.Receive(ref RemoteIpEndPoint);
            List<String> dropOptions = new List<String>();
            for (int i = 0; i < receiveBytes.Length; i++)
            {
                sensoresActivos[i] = receiveBytes[i];
                dropOptions.Add("Nodo " + receiveBytes[i]);
                
            }
            dropNodos.ClearOptions();
            dropNodos.AddOptions(dropOptions);
            // Sets nodo from the refreshed selection.
            DropdownValueChanged();
            
        }
        catch (Exception e)
        {
            // On a timeout the dropdown keeps its previous options.
            Debug.Log("Exception: " + e);
        }
    }

    void getNumeroMuestras() {
        try
        {
            // Int16 limits the count to 32767.
            numMuestras = Int16.Parse(editTextMuestras.text);
        }
        catch (Exception e) when (e is FormatException || e is OverflowException)
        {
            // The previous numMuestras stays in force.
            Debug.Log("Entrada invalida::: " + e);
        }
    }
	/// <summary>
	/// Unity calls this after a camera renders, so the component must sit on a camera; it redraws
	/// every frame from the shared sample fields in one GL.LINES batch, where every two vertices
	/// form one segment.
	/// </summary>
	void OnPostRender () {
		if (!mat) {
			Debug.LogError ("Please Assign a material on the inspector");
			return;
		}
        // Nothing is drawn until a run has stored at least two samples, and the last run stays on
        // screen after it ends.
        if (contadorMuestras > 0)
        {

            GL.Begin(GL.LINES);
            mat.SetPass(0);

            // Magnetometer data are drawn as three projections, XY, XZ and YZ, one per panel,
            // instead of time plots.
            if (sensor == 2)
            {
                graphMagPlane(0, 0, 1);
                graphMagPlane(1, 0, 2);
                graphMagPlane(2, 1, 2);
            }
            
            // Dibujar las gráficas
            for (int graph=0;graph<3;graph++){
                // Pintar líneas de cada eje

                float numPuntos = 50;
				float numLineas = 10; 
                // Grid of ten divisions, each line drawn as 50 dashes.
                drawGrid(numLineas,numPuntos,graph);

                // Dibujar una linea entre el dato + 1 y el dato actual
                if(sensor!=2)graphAccelOrGyro(graph);

            }
            
            GL.End(); 
        }
	}

    /// <summary>
    /// Plots the samples' axisX against axisY inside panel graph, centred on the middle of their
    /// observed range.
    /// </summary>
    void graphMagPlane (int graph,int axisX,int axisY) {
        GL.Color(colores[graph]);
        float[,] centro = new float[3, 2];
        scalex[graph] = size[graph].x / (maximos[axisX] - minimos[axisX]);
        scaley[graph] = size[graph].y / (maximos[axisY] - minimos[axisY]);
        centro[graph, 0] = (maximos[axisX] + minimos[axisX]) / 2f;
        centro[graph, 1] = (maximos[axisY] + minimos[axisY]) / 2f;
        
        // A single scale, the smaller of the two, keeps the aspect ratio and fits the larger span:
        // panel 4 x 2 with spans 800 and 200 gives 0.005 and 0.01, so 0.005 is used.
        if (scalex[graph] < scaley[graph])
            scale[graph] = scalex[graph];
        else
            scale[graph] = scaley[graph];

        // Vertex order p0, p0 p0, p1 p1, ..., pn pn, pn pairs up as (p0,p0), (p0,p1), ...,
        // (pn-1,pn), (pn,pn): one segment per consecutive pair plus two zero-length ones.
        GL.Vertex3(Panels[graph].transform.position.x + (positions[0, axisX] - centro[graph, 0]) * scale[graph],
                   Panels[graph].transform.position.y + (positions[0, axisY] - centro[graph, 1]) * scale[graph],
                    init[graph].z);
        for (int contador = 0; contador <= contadorMuestras; contador++)
        {
            GL.Vertex3(Panels[graph].transform.position.x + (positions[contador, axisX] - centro[graph, 0]) * scale[graph],
                       Panels[graph].transform.position.y + (positions[contador, axisY] - centro[graph, 1]) * scale[graph],
                        init[graph].z);
            GL.Vertex3(Panels[graph].transform.position.x + (positions[contador, axisX] - centro[graph, 0]) * scale[graph],
                       Panels[graph].transform.position.y + (positions[contador, axisY] - centro[graph, 1]) * scale[graph],
                        init[graph].z);
        }
        
        GL.Vertex3(Panels[graph].transform.position.x + (positions[contadorMuestras, axisX] - centro[graph, 0]) * scale[graph],
                  Panels[graph].transform.position.y + (positions[contadorMuestras, axisY] - centro[graph, 1]) * scale[graph],
                   init[graph].z);
    }

   /// <summary>
   /// Time plot of one axis in panel axis: x advances one step per sample and y is the value around
   /// the panel's centre line.
   /// </summary>
   void graphAccelOrGyro (int axis) {
        GL.Color(colores[axis]);


        // Escalar


        if (Math.Abs(maximos [axis]) > Math.Abs(minimos [axis]))
            scale [axis] = size [axis].y / (2 * Math.Abs(maximos [axis]));
        else
            scale [axis] = size [axis].y / (2 * Math.Abs(minimos [axis]));

        // Comprobar que no se ha llegado al final del intervalo


		int ventana;

		// ventana is the number of steps across the width; each step is size.x / ventana.
		if (nMuestrasVentana == 0)
            ventana = numMuestras;
        else
			ventana = nMuestrasVentana;

		// Recorrer los datos

		if (contadorMuestras > ventana) {
			// Runs stop at index numMuestras-1, so this scrolling view needs a nonzero
			// nMuestrasVentana; with contadorMuestras 150 and ventana 100, sample 49 sits at the
			// left edge, samples 50..149 at steps 1..100 and sample 150 again at step 100.
			GL.Vertex3 (init [axis].x, Panels [axis].transform.position.y + positions [contadorMuestras - ventana - 1, axis] * scale [axis], init[axis].z);
			for (int contador = contadorMuestras - ventana; contador < contadorMuestras; contador++) {
				GL.Vertex3 (init [axis].x + (contador - contadorMuestras + ventana + 1) * size [axis].x / ventana, Panels [axis].transform.position.y + positions [contador, axis] * scale [axis], init [axis].z);
                GL.Vertex3 (init [axis].x + (contador - contadorMuestras + ventana + 1) * size [axis].x / ventana, Panels [axis].transform.position.y + positions [contador, axis] * scale [axis], init [axis].z);
			}
			GL.Vertex3 (init [axis].x + ventana * size [axis].x / ventana, Panels [axis].transform.position.y + positions [contadorMuestras, axis] * scale [axis], init [axis].z);
		} else {
			// Growing view: the line starts at the left edge on the zero line and sample k sits at
			// step k+1, so ventana 100 on width 10 puts sample 0 at 0.1.
			GL.Vertex3 (init [axis].x , Panels [axis].transform.position.y, init [axis].z);
			for (int contador = 0; contador <= contadorMuestras; contador++) {
			    GL.Vertex3(init[axis].x + (contador + 1) * size[axis].x / ventana,
			    Panels[axis].transform.position.y + positions[contador, axis] * scale[axis],
                init[axis].z);
                GL.Vertex3(init[axis].x + (contador + 1) * size[axis].x / ventana,
			    Panels[axis].transform.position.y + positions[contador, axis] * scale[axis],
                init[axis].z);
            }
			GL.Vertex3(init [axis].x + (contadorMuestras + 1) *size[axis].x / ventana,
                       Panels[axis].transform.position.y + positions[contadorMuestras, axis] * scale[axis],
                        init[axis].z);
		}

	}


    /// <summary>
    /// numLineas divisions give numLineas-1 interior lines in each direction, followed by a white
    /// zero axis.
    /// </summary>
    void drawGrid(float numLineas,float numPuntos,int graph)
    {

        // Se pintan las lineas intermedias, eje X e eje Y
        GL.Color(Color.gray);
        for(int i=1;i<numLineas;i++)
        {
            for (int j = 0; j < numPuntos; j++)
            {
                // Each vertex pair is a dash from j/numPuntos to (3j+1)/(3*numPuntos) of the span,
                // a third of each step: with 50 points, dash 0 covers 0 to 1/150.
                GL.Vertex3(init[graph].x + j * size[graph].x / (numPuntos ), init[graph].y + i * size[graph].y / numLineas, init[graph].z);
                GL.Vertex3(init[graph].x + (j*3 + 1) * size[graph].x / (numPuntos*3), init[graph].y + i * size[graph].y / numLineas, init[graph].z);
                GL.Vertex3(init[graph].x + i * size[graph].x / numLineas, init[graph].y + j * size[graph].y / (numPuntos ), init[graph].z);
                GL.Vertex3(init[graph].x + i * size[graph].x / numLineas, init[graph].y + (j*3 + 1) * size[graph].y / (numPuntos*3), init[graph].z);
                
            }
        }
        GL.Color(Color.white);

        // El eje X se resalta con otro color en el cero
        for (int j = 0; j < numPuntos; j++)
        {
            // The zero line runs through the panel's centre, where graphAccelOrGyro places value
            // 0.
            GL.Vertex3(init[graph].x + j * size[graph].x / (numPuntos), Panels[graph].transform.position.y, init[graph].z);
            GL.Vertex3(init[graph].x + (j*3 + 1) * size[graph].x / (numPuntos*3), Panels[graph].transform.position.y, init[graph].z);
        }

    }
	/*
     * Calibracion de giroscopios: calcula el valor cero del dispositivo a traves de varias muestras. 
     * Mientras las calcula inicializa los maximos y minimos de los arrays para hacer graficas.
     * Se guardan los datos por si se quieren utilizar mediante otros métodos.
     */
    IEnumerator gyroCalibration()
    {
        // Real-time start, used to report the achieved sample rate.
        float batchStart = Time.realtimeSinceStartup;

        float promedioX = 0;
        float promedioY = 0;
        float promedioZ = 0;
        float batchTime;

        positions = new float[numMuestras,3];
        // Start values lie outside the short range, so the first sample replaces them on every
        // axis.
        maximos[0] = maximos[1] = maximos[2] = -33000;
        minimos[0] = minimos[1] = minimos[2] = 33000;
        for (int contador = 0; contador < numMuestras; contador++)
        {
            // Leemos los datos del nodo a través de UDP
            LeerDatos(nodo, sensor);

            promedioX += Sensores[0];
            promedioY += Sensores[1];
            promedioZ += Sensores[2];


            // Para cada eje buscamos los máximos y mínimos
            for (int i = 0; i < 3; i++)
            {
                if (maximos[i] < Sensores[i])
                    maximos[i] = Sensores[i];
                if (minimos[i] > Sensores[i])
                    minimos[i] = Sensores[i];
            }
            // Guardamos los datos en el vector de posiciones
            positions[contador, 0] = Sensores[0];
            positions[contador, 1] = Sensores[1];
            positions[contador, 2] = Sensores[2];
            // Publishing the index lets OnPostRender draw the run as it grows.
            contadorMuestras = contador;


            // One sample per frame, so the run spans numMuestras frames.
            yield return null;
        }

        // These averages are the zero offsets; they are only logged.
        promedioX = promedioX / numMuestras;
        promedioY = promedioY / numMuestras;
        promedioZ = promedioZ / numMuestras;
        Debug.Log("gx= " + promedioX + "\tgy= " + promedioY + "\tgz= " + promedioZ);
        batchTime = Time.realtimeSinceStartup - batchStart;
        // Fs is samples per second over the whole run: 500 samples in 2.5 s gives 200.
        Debug.Log("Tiempo de calibración: " + batchTime + "\tFs: " + (numMuestras / batchTime));
        // Drains replies that arrived after their timeout so they are not read as answers to later
        // requests.
        clearUdp();
    }

    IEnumerator accelCalibration()
    {
        float batchStart = Time.realtimeSinceStartup;

        

        float batchTime;
        // The position and the sums belong to this run: an arrow key or another Space press while it
        // runs changes neither its position nor its average.
        int axisActive = this.axisActive;
        double promedioX = 0, promedioY = 0, promedioZ = 0;

        positions = new float[numMuestras, 3];
        maximos[0] = maximos[1] = maximos[2] = -33000;
        minimos[0] = minimos[1] = minimos[2] = 33000;
        for (int contador = 0; contador < numMuestras; contador++)
        {
            // Leemos los datos del nodo a través de UDP
            LeerDatos(nodo, sensor);

            promedioX += Sensores[0];
            promedioY += Sensores[1];
            promedioZ += Sensores[2];


            // Para cada eje buscamos los máximos y mínimos
            for (int i = 0; i < 3; i++)
            {
                if (maximos[i] < Sensores[i])
                    maximos[i] = Sensores[i];
                if (minimos[i] > Sensores[i])
                    minimos[i] = Sensores[i];
            }
            // Guardamos los datos en el vector de posiciones
            positions[contador, 0] = Sensores[0];
            positions[contador, 1] = Sensores[1];
            positions[contador, 2] = Sensores[2];

            // accelData is 18 x numMuestras: three rows per position. It is allocated in
            // BtnCalibrarAccelEvent, and Space does nothing before that button.
            accelData[axisActive * 3, contador] = Sensores[0];
            accelData[axisActive * 3 + 1, contador] = Sensores[1];
            accelData[axisActive * 3 + 2, contador] = Sensores[2];
            contadorMuestras = contador;

            
            yield return null;
        }

        // This position's averages feed the check at the end of calibrarAccelerometros.
        accelDataProm[axisActive * 3] = promedioX / numMuestras;
		accelDataProm[axisActive * 3 + 1] = promedioY / numMuestras;
		accelDataProm[axisActive * 3 + 2] = promedioZ / numMuestras;
		Debug.Log("ax= " + accelDataProm[axisActive * 3] + "\tay= " + accelDataProm[axisActive * 3+1] + "\taz= " + accelDataProm[axisActive * 3+2]);
		batchTime = Time.realtimeSinceStartup - batchStart;
		Debug.Log("Tiempo de calibración: " + batchTime + "\tFs: " + (numMuestras / batchTime));
        clearUdp();
    }

    /// <summary>
    /// Fits a linear map with offset from raw accelerometer readings to unit gravity vectors, by
    /// least squares over every sample of the six positions.
    /// </summary>
    void calibrarAccelerometros()
    {
        // Target per position: 0 +X, 1 -X, 2 +Y, 3 -Y, 4 +Z, 5 -Z, so axisActive must match how
        // the sensor was held.
        double[,] accelBase = new double[6, 3] { { 1, 0, 0 }, { -1, 0, 0 },
				                             {0,1,0}, {0,-1,0 },
     				                         {0,0,1},{0,0,-1} };

        // accelData = 18 x numMuestras
        // Wf = (6 * numMuestras) x 4
        // Y = (6 * numMuestras) x 3
        Wf = new double[numMuestras*6, 4];
        Y = new double[numMuestras * 6, 3];
        Debug.Log(Wf.GetLength(0)+"   "+Wf.GetLength(1));
        for(int axis = 0; axis<6;axis++)
        for (int contador = 0; contador < numMuestras; contador++)
        {
			for (int i = 0; i < 3; i++)
            {
					// Row axis*numMuestras+contador holds one raw sample; with numMuestras 100,
					// position 2 sample 5 is row 205.
					Wf[axis*numMuestras+contador, i] = accelData[3 * axis + i, contador];
					Y[axis * numMuestras + contador, i] = accelBase [axis, i];
            }
				// The constant 1 in column 3 produces the offset row of X.
				Wf [axis * numMuestras + contador, 3] = 1;
        }


        // Normal-equation form (WfᵀWf)⁻¹WfᵀY, giving the 4 x 3 X that minimises the squared error
        // of Wf·X against Y.
        X = Matriz.ProductoMatrices(Matriz.ProductoMatrices(Matriz.Inversa(Matriz.ProductoMatrices(Matriz.Transpuesta(Wf), Wf)), Matriz.Transpuesta(Wf)), Y);

        //Para comprobar los resultados
        for (int i = 0;i < X.GetLength(0); i++)
        {
            string row = "";
            for (int j = 0; j < X.GetLength(1); j++)
            {
                row += "   " + X[i, j];
            }
            Debug.Log(row);
        }

        // Applies X to each position's average; results close to that position's unit vector show
        // a good fit.
        for (int i = 0; i < 6; i++) {
            Debug.Log(X[0, 0] * accelDataProm[i * 3] + X[1, 0] * accelDataProm[i * 3 + 1] + X[2,0] * accelDataProm[i * 3 + 2] + X[3,0]);
            Debug.Log(X[0, 1] * accelDataProm[i * 3] + X[1, 1] * accelDataProm[i * 3 + 1] + X[2, 1] * accelDataProm[i * 3 + 2] + X[3, 1]);
            Debug.Log(X[0, 2] * accelDataProm[i * 3] + X[1, 2] * accelDataProm[i * 3 + 1] + X[2, 2] * accelDataProm[i * 3 + 2] + X[3, 2]);
            }

    }


    /// <summary>
    /// Records numMuestras magnetometer samples and their per-axis range, which graphMagPlane uses
    /// to centre and scale the projections; no average is computed.
    /// </summary>
    IEnumerator magCalibration()
    {
        float batchStart = Time.realtimeSinceStartup;

        float batchTime;

        positions = new float[numMuestras, 3];
        maximos[0] = maximos[1] = maximos[2] = -33000;
        minimos[0] = minimos[1] = minimos[2] = 33000;
        for (int contador = 0; contador < numMuestras; contador++)
        {
            // Leemos los datos del nodo a través de UDP
            LeerDatos(nodo, sensor);

            // Para cada eje buscamos los máximos y mínimos
            for (int i = 0; i < 3; i++)
            {
                if (maximos[i] < Sensores[i])
                    maximos[i] = Sensores[i];
                if (minimos[i] > Sensores[i])
                    minimos[i] = Sensores[i];
            }
            // Guardamos los datos en el vector de posiciones
            positions[contador, 0] = Sensores[0];
            positions[contador, 1] = Sensores[1];
            positions[contador, 2] = Sensores[2];
            contadorMuestras = contador;

            yield return null;
        }
        batchTime = Time.realtimeSinceStartup - batchStart;
        Debug.Log("Tiempo de calibración: " + batchTime + "\tFs: " + (numMuestras / batchTime));

        clearUdp();
    }

	/*
     * Vacía el buffer con los datos restantes en el UDP
     */
	void clearUdp()
	{
		// Vaciar el buffer de datos sobrantes
		IPEndPoint RemoteIpEndPoint = new IPEndPoint(IPAddress.Any, 0);
		// A non-null start value enters the loop.
		Byte[] receiveBytes = new byte[1];

		// Each pass discards one datagram; the loop ends when Receive throws SocketException,
		// which the 30 ms timeout causes once nothing is waiting.
		while(receiveBytes != null){
			try
			{
				// Blocks until a message returns on this socket from a remote host.
				receiveBytes = udpClient.Receive(ref RemoteIpEndPoint);
			}
			catch (SocketException e)
			{
				Debug.Log("Exception: " + e);
				receiveBytes = null;
			}
		}
	}


    void bindUI()
    {
        // Each element is found by tag and the first match is used; a missing tag throws here,
        // during Start.
        btnConectar = GameObject.FindGameObjectsWithTag("btnConectar")[0].GetComponent<Button>();
        dropNodos = GameObject.FindGameObjectsWithTag("dropNodos")[0].GetComponent<Dropdown>();
        btnGyro = GameObject.FindGameObjectsWithTag("btnCalibrarGyro")[0].GetComponent<Button>();
        btnAccel = GameObject.FindGameObjectsWithTag("btnCalibrarAccel")[0].GetComponent<Button>();
        btnMag = GameObject.FindGameObjectsWithTag("btnCalibrarMag")[0].GetComponent<Button>();
        editTextMuestras = GameObject.FindGameObjectsWithTag("editTextMuestras")[0].GetComponent<InputField>();
        textoAccelerometro = GameObject.FindGameObjectsWithTag("textoAccel")[0].GetComponent<Text>();
		// The instruction text only shows in accelerometer mode.
		textoAccelerometro.enabled = false;
        editTextIP = GameObject.FindGameObjectsWithTag("editTextIP")[0].GetComponent<InputField>();
        
    }

    void bindGraphs()
    {
        Panels[0] = GameObject.FindGameObjectWithTag("cubex");
        Panels[1] = GameObject.FindGameObjectWithTag("cubey");
        Panels[2] = GameObject.FindGameObjectWithTag("cubez");

        colores[0] = Color.red;
        colores[1] = Color.green;
        colores[2] = Color.blue;

        for (int contador = 0; contador < 3; contador++)
        {
            // Lower-left corner of the panel at one unit less z: a panel at (0,0,5) scaled (4,2,1)
            // gives (-2,-1,4).
            init[contador] = new Vector3(Panels[contador].transform.position.x - Panels[contador].transform.localScale.x * 0.5f, Panels[contador].transform.position.y - Panels[contador].transform.localScale.y * 0.5f, Panels[contador].transform.position.z - 1);
            size[contador] = Panels[contador].transform.localScale;
        }
    }


	// Funciones de eventos UI 

    public void BtnConectarEvent()
    {
        // Port 8888 is fixed; Connect sets the default remote, so Send needs no endpoint.
        udpClient.Connect(editTextIP.text, 8888);
        // A 30 ms receive timeout makes each read fail fast instead of blocking the frame, and
        // clearUdp relies on it to stop.
        udpClient.Client.ReceiveTimeout = 30;
        cargarSensores();
    }

    public void DropdownValueChanged()
    {
        // Maps the selected item to its node number.
        nodo = sensoresActivos[dropNodos.value];
    }

    public void BtnCalibrarAccelEvent()
    {
		// An empty node list, before a successful connect, blocks calibration.
		if (dropNodos.options.Count == 0)
			return;
		axisActive = 0;
        sensor = 0;
        getNumeroMuestras();
        // A fresh 18 x numMuestras buffer discards earlier positions, so all six must be sampled
        // again after each press; sampling starts with Space.
        accelData = new double[18, numMuestras];
		// Resetting the counter to 0 clears the plot.
		contadorMuestras = 0;
        textoAccelerometro.enabled = true;
    }

    public void BtnCalibrarGyroEvent()
    {
		if (dropNodos.options.Count == 0)
			return;
		// sensor 1 selects the gyro request code and the time-plot view.
		sensor = 1;
        getNumeroMuestras();
        StartCoroutine("gyroCalibration");
        textoAccelerometro.enabled = false;
    }

    public void BtnCalibrarMagEvent()
    {
		if (dropNodos.options.Count == 0)
			return;
		// sensor 2 switches OnPostRender to the three-plane view.
		sensor = 2;
        getNumeroMuestras();
        StartCoroutine("magCalibration");
        textoAccelerometro.enabled = false;
	}

}
